/*
 * Tests SelectionListService, which keeps the client, address and employee lists of the selection
 * panel in step with the navigation facade, the API, messages from framed pages, toasts and
 * dialogs. Each test starts a facade at a URL and wires the service to a FakeApi that answers the
 * given paths, so once a list loads, the URL's last segment decides the selected entry. xUnit
 * creates a new class instance for each test, so the recorded toasts, dialogs and message
 * subscriptions held in the fields do not carry over between tests.
 */
using Ixletor.MainApp.Client.Components;
using Ixletor.MainApp.Client.Services;
using Ixletor.Shared.Messages;
using Ixletor.Shared.Models;
using BlazorFrame;

namespace Ixletor.MainApp.Client.Tests;

public class SelectionListServiceTests
{
    /// <summary>
    /// The assertions read error texts from _toasts and shown dialog contents from _dialogs.
    /// _dialogs.Answer sets the reply given to a confirmation dialog.
    /// </summary>
    readonly FakeToasts _toasts = new();
    readonly FakeDialogs _dialogs = new();
    readonly MessageService _messages = new();

    /// <summary>
    /// The same MessageService goes to the service and stays in the field, so a test can feed it
    /// framed-page messages that the service then acts on.
    /// </summary>
    async Task<(SelectionListService List, ApplicationNavigationFacade Facade)> Start(string uri, Dictionary<string, object> answers)
    {
        var (facade, _) = await Shell.Start(uri);
        var api = new ApiService(new HttpClient(new FakeApi(answers)) { BaseAddress = new Uri("https://shell:5002/") });
        return (new SelectionListService(facade, api, _messages, _toasts, _dialogs), facade);
    }

    [Fact]
    public async Task Clients_load_with_their_Spalte2_rows_joined()
    {
        var (list, _) = await Start("https://shell:5002/v/Klient/Name/2", new()
        {
            ["/api/Klient/Ids"] = new[] { 1, 2, 3 },
            ["/api/Klient/Name"] = new Dictionary<int, string> { [1] = "Alt Anna", [2] = "Berg Bea", [3] = "Cem Can" },
            ["/api/Klient/Spalte2"] = new[] { Tuple.Create(1, "Zi. 1"), Tuple.Create(1, "Zi. 2"), Tuple.Create(3, "Zi. 3") },
        });

        await list.LoadSeniorEntries(list.SeniorFilters);

        // Client 1 has two Spalte2 rows and appears once per row, with Zi. 2 before Zi. 1. Client
        // 2 has none and appears once with null. Selection 2 from the URL picks Berg Bea.
        Assert.Equal([(1, "Alt Anna", "Zi. 2"), (1, "Alt Anna", "Zi. 1"), (2, "Berg Bea", null), (3, "Cem Can", "Zi. 3")],
            list.SeniorListEntries.Select(x => (x.Id, x.Name, x.Spalte2)));
        Assert.Equal("Berg Bea", list.SelectedSenior?.Name);
    }

    [Theory]
    [InlineData("/api/Address/Ids")]
    [InlineData("/api/Address/Name")]
    public async Task A_failed_list_request_shows_an_error_and_leaves_the_list_empty(string failing)
    {
        var answers = new Dictionary<string, object>
        {
            ["/api/Address/Ids"] = new[] { 1 },
            ["/api/Address/Name"] = new[] { Tuple.Create(1, "Alt Anna") },
            ["/api/Address/Spalte2"] = Array.Empty<Tuple<int, string>>(),
        };
        // The removed path goes unanswered, and the test expects that to show up as Internal
        // Server Error in the toast text.
        answers.Remove(failing);
        var (list, _) = await Start("https://shell:5002/v/Adresse/Name/", answers);

        await list.LoadAddressEntries();

        // Either failing request leaves the whole list empty, not only the part that request
        // serves.
        Assert.Empty(list.AddressListEntries);
        Assert.Equal(["Fehler beim Laden der Adressen! \nInternal Server Error"], _toasts.Errors);
    }

    [Theory]
    [InlineData(SelectionType.AddressId, "Adresse")]
    [InlineData(SelectionType.SeniorId, "Klient")]
    public async Task A_framed_page_removes_an_entry_from_the_list_and_the_selection(SelectionType type, string area)
    {
        var (list, facade) = await Start($"https://shell:5002/v/{area}/Name/1", new()
        {
            ["/api/Address/Ids"] = new[] { 1, 2 },
            ["/api/Address/Name"] = new[] { Tuple.Create(1, "Alt Anna"), Tuple.Create(2, "Berg Bea") },
            ["/api/Address/Spalte2"] = Array.Empty<Tuple<int, string>>(),
            ["/api/Klient/Ids"] = new[] { 1, 2 },
            ["/api/Klient/Name"] = new Dictionary<int, string> { [1] = "Alt Anna", [2] = "Berg Bea" },
            ["/api/Klient/Spalte2"] = Array.Empty<Tuple<int, string>>(),
        });
        await list.LoadAddressEntries();
        await list.LoadSeniorEntries(list.SeniorFilters);

        // The type number in the message is the SelectionType value itself, so each case removes
        // entry 1 from the matching list.
        _messages.ReceiveMessageFromMainIFrame(new IframeMessage { Data = $$$"""{"type":"RemoveEntryFromSelectionMsg","data":{"type":{{{(int)type}}},"entryId":1}}""" });

        Assert.Equal([2], (type == SelectionType.SeniorId ? list.SeniorListEntries : list.AddressListEntries).Select(x => x.Id));
        // Removing the selected entry also resets that selection to 0.
        Assert.Equal(0, facade.CurrentSelections[type]);
    }

    /// <summary>
    /// Cases: with No, only the question is shown and the entry stays. With Yes and a server
    /// refusal, the refusal text follows as a second dialog and the entry stays. With Yes and
    /// success, the entry goes after one dialog.
    /// </summary>
    [Theory]
    [InlineData(DialogResult.No, true, new[] { 1 }, 1)]
    [InlineData(DialogResult.Yes, false, new[] { 1 }, 2)]
    [InlineData(DialogResult.Yes, true, new int[0], 1)]
    public async Task Deleting_an_address_asks_first_and_shows_a_refusal(DialogResult answer, bool success, int[] remaining, int dialogs)
    {
        var (list, _) = await Start("https://shell:5002/v/Adresse/Name/1", new()
        {
            ["/api/Address/Ids"] = new[] { 1 },
            ["/api/Address/Name"] = new[] { Tuple.Create(1, "Alt Anna") },
            ["/api/Address/Spalte2"] = Array.Empty<Tuple<int, string>>(),
            ["/api/Address/Delete"] = new ActionResponse { Success = success, ErrorMessage = success ? null : "Adresse ist einem Klienten zugeordnet!" },
        });
        await list.LoadAddressEntries();
        _dialogs.Answer = answer;

        await list.DeleteAddress();

        // The slice [..dialogs] keeps the first one or both expected texts, matching the dialog
        // count of the case.
        Assert.Equal(new[] { "Wollen Sie die Adresse Alt Anna wirklich löschen?", "Adresse ist einem Klienten zugeordnet!" }[..dialogs],
            _dialogs.Shown.Select(x => ((DialogTextContent)x).Content));
        Assert.Equal(remaining, list.AddressListEntries.Select(x => x.Id));
    }

    [Fact]
    public async Task Deleting_a_client_offers_its_orphaned_addresses()
    {
        var (list, facade) = await Start("https://shell:5002/v/Klient/Name/1", new()
        {
            ["/api/Klient/Ids"] = new[] { 1 },
            ["/api/Klient/Name"] = new Dictionary<int, string> { [1] = "Alt Anna" },
            ["/api/Klient/Spalte2"] = Array.Empty<Tuple<int, string>>(),
            ["/api/Klient/Delete"] = new DeleteSeniorResponse { Success = true, BpersonIdsToDelete = { [7] = "Alt Otto" } },
        });
        await list.LoadSeniorEntries(list.SeniorFilters);

        await list.DeleteSenior();

        Assert.Empty(list.SeniorListEntries);
        Assert.Equal(0, facade.CurrentSelections[SelectionType.SeniorId]);
        // The second shown dialog is the offer. Its Configuration is run on a fresh component to
        // read what the dialog would pass in.
        var offer = Assert.IsType<DialogComponentContent<AdressDeleteComponent>>(_dialogs.Shown[1]);
        var component = new AdressDeleteComponent();
        offer.Configuration(component);
        Assert.Equal("Alt Otto", component.Bezugspersonen[7]);
    }

    [Fact]
    public async Task Creating_an_address_lists_it_first_and_selects_it()
    {
        // Only the create path is answered. The service moves the facade from Klient to Adresse on
        // its own.
        var (list, facade) = await Start("https://shell:5002/v/Klient/Name/", new() { ["/api/Address/Create"] = 9 });

        await list.CreateAddress();

        // The new address goes first in the list, under the placeholder name @Neu @Neu.
        Assert.Equal((9, "@Neu @Neu"), (list.AddressListEntries[0].Id, list.AddressListEntries[0].Name));
        Assert.Equal("Adresse", facade.CurrentArea);
        Assert.Equal(9, list.SelectedAddress?.Id);
    }

    [Fact]
    public async Task Employees_load_and_picking_one_puts_its_id_in_the_url()
    {
        var (list, facade) = await Start("https://shell:5002/v/Mitarbeiter/Name/3", new()
        {
            ["/api/Pfleger/Name"] = new[] { Tuple.Create(2, "Berg Ben"), Tuple.Create(3, "Muster Abel") },
        });

        await list.LoadPflegerEntries();
        // Selection 3 in the URL picks Muster Abel once the list loads.
        Assert.Equal("Muster Abel", list.SelectedPfleger?.Name);

        // Picking entry 2 writes its id into the URL and also updates SelectedPfleger.
        list.SetPflegerEntry(list.PflegerListEntries[0]);

        Assert.Equal("https://shell:5002/v/Mitarbeiter/Name/2", facade.Uri);
        Assert.Equal("Berg Ben", list.SelectedPfleger?.Name);
    }
}
