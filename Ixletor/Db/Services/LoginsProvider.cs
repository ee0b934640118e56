using Dapper;
using Microsoft.Data.SqlClient;

namespace Ixletor.Db.Services;

/// <summary>
/// The logins of a tenant database: the users (tblPfleger) with a SQL login name or an identity-DB link.
/// </summary>
public class LoginsProvider(string connectionString)
{
    public record LoginEntry(int Id, string Name);

    /// <summary>Logins whose last name matches the filter ("*" stands for any text), ordered by name.</summary>
    public async Task<IEnumerable<LoginEntry>> GetEntries(string filter)
    {
        using var con = new SqlConnection(connectionString);
        var rows = await con.QueryAsync<(int PflegerID, string? Nachname, string? Vorname)>(
            "select PflegerID, Nachname, Vorname from tblPfleger " +
            "where (Benutzername <> '' or TdIdentityId is not null) and Nachname like @filter " +
            "order by Nachname, Vorname",
            new { filter = filter.Replace('*', '%') });
        return rows.Select(x => new LoginEntry(x.PflegerID, $"{x.Nachname} {x.Vorname}".Trim()));
    }
}
