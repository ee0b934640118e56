/*
 * Drives ApplicationNavigationFacade through URLs of the form /v/{area}/{view}/{selection} and
 * checks both directions. A URL sets the area, the highlighted view, the features and the
 * selection, and the Apply and TryToApplyView methods build the next URL. Shell.Start returns the
 * facade together with the NavigationManager it follows, so a NavigateTo on that manager reaches
 * the facade as well.
 */
using Ixletor.Shared.Models;

namespace Ixletor.MainApp.Client.Tests;

public class NavigationTests
{
    [Fact]
    public async Task Url_gives_area_view_and_selection_and_selection_gives_url()
    {
        var (facade, nav) = await Shell.Start("https://shell:5002/v/Klient/Stammdaten/5");

        Assert.Equal("Klient", facade.CurrentArea);
        Assert.Equal(["Klient", "Adresse", "Mitarbeiter"], facade.Areas);
        Assert.Equal([("Name", false), ("Stammdaten", true)], facade.Items.Select(x => (x.Name, x.IsHighlighted)));
        Assert.Equal(5, facade.CurrentSelections[SelectionType.SeniorId]);
        // FrontendUri is expected without the shell's port 5002, while nav.Uri keeps it.
        Assert.Equal("https://shell/v/Klient/Stammdaten/5", facade.FrontendUri);

        // ApplySelection gets SelectionType.Client, while the URL was read into SeniorId; both
        // land in the same last segment, and area and view stay as they were.
        facade.ApplySelection(new KeyValuePair<SelectionType, object>(SelectionType.Client, 8));
        Assert.Equal("https://shell:5002/v/Klient/Stammdaten/8", nav.Uri);

        facade.ApplyItem(facade.Items.Single(x => x.Name == "Name").Id);
        Assert.Equal("https://shell:5002/v/Klient/Name/8", nav.Uri);

        nav.NavigateTo("https://shell:5002/v/Adresse/Name/3");
        Assert.Equal("Adresse", facade.CurrentArea);
        Assert.Equal(["list-adresse"], facade.Features);
        Assert.Equal(3, facade.CurrentSelections[SelectionType.AddressId]);
    }

    [Fact]
    public async Task Start_url_opens_the_first_view_and_an_area_returns_to_its_last_view()
    {
        var (facade, nav) = await Shell.Start("https://shell:5002/");
        // The bare start URL is replaced by the first area's first view with an empty selection
        // segment.
        Assert.Equal("https://shell:5002/v/Klient/Name/", nav.Uri);

        // Item 1 is Stammdaten in Klient, so going back to Klient reopens Stammdaten rather than
        // Name, while Adresse opens its first view.
        facade.ApplyItem(1);
        facade.ApplyArea("Adresse");
        Assert.Equal("https://shell:5002/v/Adresse/Name/", nav.Uri);
        facade.ApplyArea("Klient");
        Assert.Equal("https://shell:5002/v/Klient/Stammdaten/", nav.Uri);
    }

    [Theory]
    [InlineData("https://shell:5002/v/Klient/Name/", "Bitte wählen Sie einen Klienten aus der Liste aus!")]
    [InlineData("https://shell:5002/v/Adresse/Name/", "Bitte wählen Sie eine Person aus der Adressliste aus!")]
    [InlineData("https://shell:5002/v/Mitarbeiter/Name/", "Bitte wählen Sie einen Mitarbeiter aus der Liste aus!")]
    public async Task A_view_without_its_selection_shows_a_hint(string uri, string hint)
    {
        var (facade, _) = await Shell.Start(uri);
        // With an empty selection segment, FrontendUri holds a hint text instead of an address,
        // with its own wording per area.
        Assert.Equal(hint, facade.FrontendUri);
    }

    [Fact]
    public async Task TryToApplyView_opens_a_named_view_with_its_selection_or_refuses_an_unknown_one()
    {
        var (facade, nav) = await Shell.Start("https://shell:5002/v/Klient/Name/5");

        // Adresse offers no Stammdaten view, so false is expected. The second call passes a
        // selection, and that selection becomes the URL's last segment.
        Assert.False(facade.TryToApplyView("Adresse", "Stammdaten"));
        Assert.True(facade.TryToApplyView("Adresse", "Name", new KeyValuePair<SelectionType, object>(SelectionType.AddressId, 4)));
        Assert.Equal("https://shell:5002/v/Adresse/Name/4", nav.Uri);
    }
}
