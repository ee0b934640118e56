/*
 * Calls the client endpoints against a seeded tenant per test. It covers station filter options,
 * filtered ids, sorted names, the room of the current booking, creation with a default address
 * taken from a user setting, and deletion with its refusals and orphaned addresses. The seed holds
 * six clients, which is why creation returns id 7 and a refused delete leaves the count at six.
 */
using System.Net.Http.Json;
using Ixletor.Shared.Models;

namespace Ixletor.MainApp.Tests;

[Collection(nameof(MainApp))]
public class KlientTests(MainApp app)
{
    [Fact]
    public async Task Filters_offer_the_stations()
    {
        Tenant t = await app.NewTenant();

        SeniorFilters filters = (await t.Http.GetFromJsonAsync<SeniorFilters>("api/Klient/Filters"))!;

        Assert.Equal(["Haus A", "Haus B"], filters.Station.Options);
    }

    /// <summary>
    /// The % in "B%" acts as a wildcard and matches Berg Bruno only. Station compares the selected
    /// option text.
    /// </summary>
    [Theory]
    [InlineData("", "", new[] { 1, 2, 3, 4, 5, 6 })]
    [InlineData("Nachname", "Alt", new[] { 1, 4 })]
    [InlineData("Vorname", "B%", new[] { 2 })]
    [InlineData("Station", "Haus A", new[] { 1 })]
    public async Task Ids_follow_each_filter(string filter, string value, int[] expected)
    {
        Tenant t = await app.NewTenant();
        SeniorFilters filters = new();
        switch (filter)
        {
            case "Nachname": (filters.Nachname.Active, filters.Nachname.Value) = (true, value); break;
            case "Vorname": (filters.Vorname.Active, filters.Vorname.Value) = (true, value); break;
            case "Station": (filters.Station.Active, filters.Station.SelectedItem) = (true, value); break;
        }

        HttpResponseMessage response = await t.Http.PostAsJsonAsync("api/Klient/Ids", filters);

        int[] ids = (await response.Content.ReadFromJsonAsync<int[]>())!;
        Assert.Equal(expected, ids.Order());
    }

    [Fact]
    public async Task Names_come_sorted_by_surname_then_first_name()
    {
        Tenant t = await app.NewTenant();

        HttpResponseMessage response = await t.Http.PostAsJsonAsync("api/Klient/Name", new[] { 1, 2, 4, 5 });

        Dictionary<int, string> names = (await response.Content.ReadFromJsonAsync<Dictionary<int, string>>())!;
        // The pairs are compared as a sequence, so the order of the returned object matters: Alt
        // Adele comes before Alt Alma.
        Assert.Equal([new(4, "Alt Adele"), new(1, "Alt Alma"), new(2, "Berg Bruno"), new KeyValuePair<int, string>(5, "Engel Emil")], names);
    }

    [Fact]
    public async Task Spalte2_gives_the_room_of_the_current_booking()
    {
        Tenant t = await app.NewTenant();

        HttpResponseMessage response = await t.Http.PostAsJsonAsync("api/Klient/Spalte2", new[] { 1, 5 });

        // Client 5 gets no row, so only the room of client 1's booking comes back.
        Assert.Equal([Tuple.Create(1, "A101")], await response.Content.ReadFromJsonAsync<Tuple<int, string>[]>());
    }

    // The default address is the setting EinstellungVerwaltungKlientenAdresse of the signed-in user (type Benutzer);
    // one of another user is not read.
    [Theory]
    [InlineData(3, 1, "Bremen")]
    [InlineData(3, 2, null)]
    public async Task Create_adds_a_client_with_the_default_address(int typ, int pflegerId, string? ort)
    {
        Tenant t = await app.NewTenant();
        // Wert holds Key=>Value pairs, each ended by ~. Each key is expected in its own column:
        // PLZ in Postleitzahl, Feld1 in Feld1, and so on.
        await t.Execute("INSERT INTO tblEinstellung (Name, Typ, PflegerID, Wert) VALUES ('EinstellungVerwaltungKlientenAdresse', @typ, @pflegerId, @wert)",
            new { typ, pflegerId, wert = "Anschrift=>Hauptstraße 1~PLZ=>28195~Ort=>Bremen~Land=>Deutschland~Feld1=>Tür 3~" });

        int id = await t.Http.GetFromJsonAsync<int>("api/Klient/Create");

        Assert.Equal(7, id);
        // The new client is named @Neu @Neu with Status 4, and a row with the same id must also
        // exist in tblSenior1.
        Assert.Equal(["@Neu @Neu 4"], await t.Query<string>("SELECT Nachname + ' ' + Vorname + ' ' + CAST(Status AS nvarchar(10)) FROM tblSenior WHERE SeniorID = @id", new { id }));
        Assert.Single(await t.Query<int>("SELECT SeniorID FROM tblSenior1 WHERE SeniorID = @id", new { id }));
        // The default address is a tblBezugspersonen row linked with Beziehung 'Adresse' and named
        // @Neu in both cases. Without a readable setting, its other columns stay null.
        var address = (await t.Query<(string, string?, string?, string?, string?, string?)>(
            "SELECT b.Nachname, b.Anschrift, b.Postleitzahl, b.Ort, b.Land, b.Feld1 FROM tblSeniorBezugspersonen sb JOIN tblBezugspersonen b ON b.BPersonID = sb.BPersonID WHERE sb.SeniorID = @id AND sb.Beziehung = 'Adresse'", new { id })).Single();
        Assert.Equal(ort == null ? ("@Neu", null, null, null, null, null) : ("@Neu", "Hauptstraße 1", "28195", "Bremen", "Deutschland", "Tür 3"), address);
    }

    /// <summary>
    /// Clients 1, 3 and 4 each hold a different kind of dependent data in the seed, and each kind
    /// has its own refusal text.
    /// </summary>
    [Theory]
    [InlineData(1, "Diese Klientin / Dieser Klient kann nicht aus der Datenbank gelöscht werden! Es ist noch eine Belegung zugeordnet.")]
    [InlineData(3, "Diese Klientin / Dieser Klient kann nicht aus der Datenbank gelöscht werden! Es wurden bereits Durchführungsnachweise oder Berichte dokumentiert.")]
    [InlineData(4, "Diese Klientin / Dieser Klient kann nicht aus der Datenbank gelöscht werden! Es wurden bereits Daten in der Anamnese oder im Datenblatt eingetragen.")]
    [InlineData(99, "Klient konnte nicht gefunden werden!")]
    public async Task Delete_is_refused(int id, string message)
    {
        Tenant t = await app.NewTenant();

        HttpResponseMessage response = await t.Http.PostAsJsonAsync("api/Klient/Delete", id);

        DeleteSeniorResponse result = (await response.Content.ReadFromJsonAsync<DeleteSeniorResponse>())!;
        Assert.False(result.Success);
        Assert.Equal(message, result.ErrorMessage);
        // Six clients remain, so a refused delete changes nothing.
        Assert.Equal(6, (await t.Query<int>("SELECT count(*) FROM tblSenior")).Single());
    }

    // Client 5 has a booking from 2099 and a deleted DFN only; of its addresses 2 relates to nobody else, 3 also to client 1.
    [Fact]
    public async Task Delete_removes_the_client_and_offers_its_orphaned_addresses()
    {
        Tenant t = await app.NewTenant();

        HttpResponseMessage response = await t.Http.PostAsJsonAsync("api/Klient/Delete", 5);

        DeleteSeniorResponse result = (await response.Content.ReadFromJsonAsync<DeleteSeniorResponse>())!;
        Assert.True(result.Success);
        Assert.Equal(new Dictionary<int, string> { [2] = "Engel Erika" }, result.BpersonIdsToDelete);
        // The client row, its booking and its address links are all removed together.
        Assert.Empty(await t.Query<int>("SELECT SeniorID FROM tblSenior WHERE SeniorID = 5 UNION SELECT SeniorID FROM tblSeniorBelegung WHERE SeniorID = 5 UNION SELECT SeniorID FROM tblSeniorBezugspersonen WHERE SeniorID = 5"));
        // Address 2 is no longer linked to any client, so deleting it now succeeds.
        response = await t.Http.PostAsJsonAsync("api/Address/Delete", 2);
        Assert.True((await response.Content.ReadFromJsonAsync<ActionResponse>())!.Success);
    }
}
