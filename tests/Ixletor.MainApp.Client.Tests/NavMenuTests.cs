/*
 * Renders NavMenu with bUnit against the navigation facade from Shell.Start and a FakeApi that
 * answers client names, then navigates to check that the menu follows the current URL. The case
 * covered is leaving a view with a selected client for a view of another area without any
 * selection. The client's name must disappear there instead of lingering from the earlier area.
 */
using Bunit;
using Ixletor.MainApp.Client.Components;
using Ixletor.MainApp.Client.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FluentUI.AspNetCore.Components;

namespace Ixletor.MainApp.Client.Tests;

public class NavMenuTests : BunitContext
{
    [Fact]
    public async Task A_view_without_a_selection_shows_no_name_of_the_last_area()
    {
        var (facade, nav) = await Shell.Start("https://shell:5002/v/Klient/Name/");
        Services.AddSingleton<NavigationManager>(nav);
        Services.AddSingleton<IApplicationNavigationFacade>(facade);
        // Only the name lookup is answered, which is enough for the menu to show the name of
        // client 1 selected below.
        Services.AddSingleton(new ApiService(new HttpClient(new FakeApi(new()
        {
            ["/api/Klient/Name"] = new Dictionary<int, string> { [1] = "Alt Anna" },
        })) { BaseAddress = new Uri("https://shell:5002/") }));
        Services.AddSingleton<ISelectionPanelService, SelectionPanelService>();
        Services.AddFluentUIComponents();
        ComponentFactories.AddStub<AntiforgeryToken>();
        // Loose mode lets JS interop calls from the Fluent UI components return defaults instead
        // of failing the render.
        JSInterop.Mode = JSRuntimeMode.Loose;
        var cut = Render<NavMenu>();

        await cut.InvokeAsync(() => nav.NavigateTo("https://shell:5002/v/Klient/Name/1"));
        // WaitForAssertion retries, since the name arrives through an asynchronous API call after
        // the navigation.
        cut.WaitForAssertion(() => Assert.Contains("Alt Anna", cut.Markup));

        await cut.InvokeAsync(() => nav.NavigateTo("https://shell:5002/v/Adresse/Name/"));
        cut.WaitForAssertion(() => Assert.Contains("Adresse › Name", cut.Markup));
        Assert.DoesNotContain("Alt Anna", cut.Markup);
    }
}
