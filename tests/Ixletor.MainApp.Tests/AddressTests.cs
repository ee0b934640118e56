/*
 * Calls the address endpoints of the main app against a tenant database seeded from Seed.sql,
 * checking filter options, filtered ids, sorted names, creation and deletion with its refusals.
 * Each test gets its own tenant, so rows created or deleted in one test cannot affect another. The
 * expected ids and names follow the five seeded addresses.
 */
using System.Net.Http.Json;
using Ixletor.Shared.Models;

namespace Ixletor.MainApp.Tests;

[Collection(nameof(MainApp))]
public class AddressTests(MainApp app)
{
    [Fact]
    public async Task Filters_offer_groups_stations_clients_and_relationships()
    {
        Tenant t = await app.NewTenant();

        AddressFilters filters = (await t.Http.GetFromJsonAsync<AddressFilters>("api/Address/Filters"))!;

        Assert.Equal(["Ärzte", "Angehörige"], filters.Gruppe.Options);
        Assert.Equal(["Haus A", "Haus B"], filters.StationOptions);
        Assert.Contains(filters.SeniorsOptions, x => x.Id == 5 && x.Name == "Engel Emil");
        Assert.Equal(["Hausarzt", "Tochter"], filters.Beziehung.Options);
    }

    /// <summary>
    /// The % in "K%" acts as a wildcard and matches Kurz Karla only. Bezug takes a client id as
    /// text, and here it matches the addresses related to client 5.
    /// </summary>
    [Theory]
    [InlineData("", "", new[] { 1, 2, 3, 4, 5 })]
    [InlineData("Gruppe", "Ärzte", new[] { 4, 5 })]
    [InlineData("Anrede", "Herr", new[] { 3, 5 })]
    [InlineData("Nachname", "Alt", new[] { 3, 5 })]
    [InlineData("Vorname", "K%", new[] { 4 })]
    [InlineData("Ort", "Hamburg", new[] { 3, 5 })]
    [InlineData("OhBezug", "", new[] { 1, 4 })]
    [InlineData("Beziehung", "Sohn", new[] { 3 })]
    [InlineData("Bezug", "5", new[] { 2, 3 })]
    public async Task Ids_follow_each_filter(string filter, string value, int[] expected)
    {
        Tenant t = await app.NewTenant();
        // A new AddressFilters has nothing active, so the empty case returns all five ids. Each
        // other case switches on exactly one filter.
        AddressFilters filters = new();
        switch (filter)
        {
            case "Gruppe": (filters.Gruppe.Active, filters.Gruppe.SelectedItem) = (true, value); break;
            case "Anrede": (filters.Anrede.Active, filters.Anrede.Value) = (true, value); break;
            case "Nachname": (filters.Nachname.Active, filters.Nachname.Value) = (true, value); break;
            case "Vorname": (filters.Vorname.Active, filters.Vorname.Value) = (true, value); break;
            case "Ort": (filters.Ort.Active, filters.Ort.Value) = (true, value); break;
            case "OhBezug": filters.OhBezug = true; break;
            case "Beziehung": (filters.Beziehung.Active, filters.Beziehung.SelectedItem) = (true, value); break;
            case "Bezug": (filters.FilterBezugActive, filters.BezugValue) = (true, value); break;
        }

        HttpResponseMessage response = await t.Http.PostAsJsonAsync("api/Address/Ids", filters);

        int[] ids = (await response.Content.ReadFromJsonAsync<int[]>())!;
        // The ids are sorted before comparing, so the endpoint's own order does not matter here.
        Assert.Equal(expected, ids.Order());
    }

    [Fact]
    public async Task Names_come_sorted_by_surname_then_first_name()
    {
        Tenant t = await app.NewTenant();

        HttpResponseMessage response = await t.Http.PostAsJsonAsync("api/Address/Name", new[] { 1, 2, 3, 4, 5 });

        Tuple<int, string>[] names = (await response.Content.ReadFromJsonAsync<Tuple<int, string>[]>())!;
        // Alt Adam before Alt Albert shows that a tie on surname is broken by first name.
        Assert.Equal([Tuple.Create(5, "Alt Adam"), Tuple.Create(3, "Alt Albert"), Tuple.Create(2, "Engel Erika"),
            Tuple.Create(4, "Kurz Karla"), Tuple.Create(1, "Muster Anna")], names);
    }

    [Fact]
    public async Task Create_adds_a_new_address()
    {
        Tenant t = await app.NewTenant();

        int id = await t.Http.GetFromJsonAsync<int>("api/Address/Create");

        // The seed holds five addresses, so the new one is expected to get id 6.
        Assert.Equal(6, id);
        // The new row has BezugsTypID 3 and the placeholder @Neu in both name parts.
        Assert.Equal(["@Neu @Neu"], await t.Query<string>("SELECT Nachname + ' ' + Vorname FROM tblBezugspersonen WHERE BPersonID = @id AND BezugsTypID = 3", new { id }));
    }

    /// <summary>
    /// Address 3 is related to two clients and address 1 to one employee. An unknown id gets a
    /// message of its own.
    /// </summary>
    [Theory]
    [InlineData(3, "Diese Adresse steht mit 2 Klient(en) in Beziehung. Diese Adresse kann nicht gelöscht werden, solange sie in Bezug zu einem Klienten steht")]
    [InlineData(1, "Diese Adresse steht mit 1 Mitarbeiter(n) in Beziehung. Diese Adresse kann nicht gelöscht werden, solange sie in Bezug zu einem Mitarbeiter steht")]
    [InlineData(99, "Konnte Adresse nicht finden!")]
    public async Task Delete_is_refused(int id, string message)
    {
        Tenant t = await app.NewTenant();

        HttpResponseMessage response = await t.Http.PostAsJsonAsync("api/Address/Delete", id);

        ActionResponse result = (await response.Content.ReadFromJsonAsync<ActionResponse>())!;
        Assert.False(result.Success);
        Assert.Equal(message, result.ErrorMessage);
        // The count is still five, so a refused delete removes nothing.
        Assert.Equal(5, (await t.Query<int>("SELECT count(*) FROM tblBezugspersonen")).Single());
    }

    [Fact]
    public async Task Delete_removes_an_address_without_relations()
    {
        Tenant t = await app.NewTenant();

        HttpResponseMessage response = await t.Http.PostAsJsonAsync("api/Address/Delete", 4);

        Assert.True((await response.Content.ReadFromJsonAsync<ActionResponse>())!.Success);
        Assert.Empty(await t.Query<int>("SELECT BPersonID FROM tblBezugspersonen WHERE BPersonID = 4"));
        // Both the address row and its group memberships are gone.
        Assert.Empty(await t.Query<int>("SELECT BPersonID FROM tblBezugspersonGruppe WHERE BPersonID = 4"));
    }
}
