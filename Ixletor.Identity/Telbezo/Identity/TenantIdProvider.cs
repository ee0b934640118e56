/*
 * Caches tenant ids by name, ignoring case, so cache hits skip the database. Only names that were
 * found get cached, so an unknown name is queried again on every call.
 */
using System.Collections.Concurrent;
using Telbezo.Identity.Model;

namespace Telbezo.Identity;

/// <summary>Ids of the identity database's tenants by name, read once per name.</summary>
public class TenantIdProvider(Func<TdIdentityDbContext?> dbFactory)
{
    private readonly ConcurrentDictionary<string, int> _ids = new(StringComparer.OrdinalIgnoreCase);

    public int? GetTenantId(string tenant)
    {
        if (_ids.TryGetValue(tenant, out var id))
        {
            return id;
        }

        // A null context yields null, which is treated like an unknown tenant.
        using var db = dbFactory();
        var found = db?.Tenants.Where(x => x.Name == tenant).Select(x => (int?)x.Id).FirstOrDefault();
        if (found.HasValue)
        {
            _ids[tenant] = found.Value;
        }
        return found;
    }
}
