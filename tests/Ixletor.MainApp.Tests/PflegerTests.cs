/*
 * Checks that a seeded tenant's employee names come sorted by surname and then first name, with
 * Muster Abel before Muster Anna.
 */
using System.Net.Http.Json;

namespace Ixletor.MainApp.Tests;

[Collection(nameof(MainApp))]
public class PflegerTests(MainApp app)
{
    [Fact]
    public async Task Employees_come_sorted_by_surname_then_first_name()
    {
        Tenant t = await app.NewTenant();

        Tuple<int, string>[] names = (await t.Http.GetFromJsonAsync<Tuple<int, string>[]>("api/Pfleger/Name"))!;

        Assert.Equal([Tuple.Create(2, "Berg Ben"), Tuple.Create(3, "Muster Abel"), Tuple.Create(1, "Muster Anna")], names);
    }
}
