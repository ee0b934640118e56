/*
 * Reads td13 sign-in subjects with Dapper through one shared select over UserTenants, Users and
 * Tenants, whose column aliases match Td13Subject's constructor parameters. A lookup goes either
 * by user name and tenant name, with the tenant resolved to an id through TenantIdProvider, or by
 * subject id. Each lookup opens its own connection and returns null when no row matches.
 */
using Dapper;

namespace Telbezo.Identity.Td13;

/// <summary>A user's access to one tenant, as the td13 login sees it.</summary>
public record Td13Subject(int SubjectId, int UserId, string UserName, string? PasswordHash, bool TwoFactorEnabled, string Tenant);

/// <summary>Finds td13 sign-in subjects (user + tenant) in the td13 identity database.</summary>
public class Td13IdentityRepository(Td13ConnectionFactory connectionFactory, TenantIdProvider tenantIdProvider)
{
    private const string Select =
        "select ut.Id as SubjectId, u.Id as UserId, u.UserName, u.PasswordHash, u.TwoFactorEnabled, t.Name as Tenant " +
        "from UserTenants ut inner join Users u on u.Id = ut.UserId inner join Tenants t on t.Id = ut.TenantId ";

    public async Task<Td13Subject?> FindSubject(string userName, string tenant)
    {
        var tenantId = tenantIdProvider.GetTenantId(tenant);
        if (tenantId == null)
        {
            return null;
        }

        await using var con = await connectionFactory.OpenAsync();
        // The name is lowered with ToLowerInvariant to match UserName_Lower, so "Alice" and
        // "ALICE" find the same row.
        return await con.QueryFirstOrDefaultAsync<Td13Subject>(Select + "where u.UserName_Lower = @userName and ut.TenantId = @tenantId",
            new { userName = userName.ToLowerInvariant(), tenantId });
    }

    public async Task<Td13Subject?> FindSubject(int subjectId)
    {
        await using var con = await connectionFactory.OpenAsync();
        return await con.QueryFirstOrDefaultAsync<Td13Subject>(Select + "where ut.Id = @subjectId", new { subjectId });
    }
}
