/*
 * Reads the claims a tenant adds to its users' tokens from the identity database, behind the
 * IIdentityRepository interface.
 */
using Microsoft.EntityFrameworkCore;
using Telbezo.Identity.Legacy.Model;
using Telbezo.Identity.Model;

namespace Telbezo.Identity.Legacy.Model
{
    public class ClaimDTO
    {
        public string Type { get; set; } = string.Empty;
        public string Value { get; set; } = string.Empty;
    }
}

namespace Telbezo.Identity.Legacy
{
    public interface IIdentityRepository
    {
        /// <summary>The claims of the given types that the tenant adds to its users' tokens.</summary>
        Task<ClaimDTO[]> GetTenantClaims(string? tenant, string[] types);
    }

    public class IdentityRepository(TdIdentityDbContext db) : IIdentityRepository
    {
        public async Task<ClaimDTO[]> GetTenantClaims(string? tenant, string[] types)
        {
            // All claims of the tenant are loaded first, and the filter by type runs in memory. An
            // empty types array or an unknown tenant name gives an empty result, and duplicate
            // claims are kept.
            var claims = await db.TenantClaims.Where(x => x.Tenant.Name == tenant).ToListAsync();
            return claims.Where(x => types.Contains(x.Type))
                .Select(x => new ClaimDTO { Type = x.Type, Value = x.Value })
                .ToArray();
        }
    }
}
