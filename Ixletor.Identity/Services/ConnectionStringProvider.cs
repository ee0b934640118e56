using Ixletor.Identity;
using Ixletor.Db;
using Microsoft.Data.SqlClient;

namespace Ixletor.Identity.Services;

/// <summary>
/// Klasse wird von allen Mandanten benutzt.
/// </summary>
public class ConnectionStringProvider : Dictionary<string, string> //!!!Die Instanz dient auch als cache!!!
{
    /// <summary>
    /// Referenz für die Datentabelle auf Ixletor.DbUp.Tenants
    /// </summary>
    private Tenant[] allTenants;

    public ConnectionStringProvider(Dictionary<string, string> connectionStrings, Tenant[] tenants) : base(connectionStrings)
    {
        allTenants = tenants;
    }

    /// <summary>
    /// Eine dynamische Verbindung "r_db_[db]" kann für Mandanten erstellt werden. Die Datenbank muss bestehen!
    /// </summary>
    public string ForResource(string resource)
    {
        if (resource.StartsWith("r_db"))
        {
            var targetDb = resource.Replace("r_db_", "");
            return ForDB(targetDb);
        }
        return string.Empty;
    }

    /// <summary>
    /// Liefert den Connectionstring für den Mandanten
    /// </summary>
    public string ForTenant(string tenant)
    {
        string dbName = this.allTenants.Where(x => x.Name == tenant).FirstOrDefault()?.DB ?? string.Empty;
        if (!string.IsNullOrEmpty(dbName) && this.TryGetValue(dbName, out string? connectionString))
        {
            return connectionString;
        }
        return string.Empty;
    }

    /// <summary>
    /// Ermittelt den Mandanten mit der gegebenen 'DB'
    /// </summary>
    public string getTenantFromDb(string db, string server)
    {
        return this.allTenants.Where(x => x.DB == db).FirstOrDefault()?.Name ?? string.Empty;
    }

    /// <summary>
    /// Liefert den Connectionstring für die DB; ist ein Server angegeben,
    /// nur wenn dieser mit der DataSource übereinstimmt
    /// </summary>
    public string ForDB(string db, string server = "")
    {
        if (this.TryGetValue(db, out string connectionString))
        {
            if (!string.IsNullOrEmpty(server))
            {
                SqlConnectionStringBuilder csb = new SqlConnectionStringBuilder(connectionString);
                if( !server.Equals( csb.DataSource, StringComparison.OrdinalIgnoreCase ) )
                {
                    return string.Empty;
                }
            }
            return connectionString;
        }
        return string.Empty;
    }

}
