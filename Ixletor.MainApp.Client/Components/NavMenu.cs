/*
 * Renders the top bar twice in one render tree: a desktop bar shown from the lg breakpoint and a
 * compact mobile bar below it. On start it fetches the user's display name and subscribes to
 * location changes. Each change reloads the label and name of the current client or address
 * selection through the API service, then re-renders. The desktop bar holds that name, the
 * NavComponent items, the user name, an area selector bound to the facade, a help link and a
 * logout form. The mobile bar opens the drawer and toggles the selection panel.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Ixletor.MainApp.Client.Models;
using Ixletor.MainApp.Client.Services;
using Ixletor.Shared.Models;

namespace Ixletor.MainApp.Client.Components;

public class NavMenu : ComponentBase, IDisposable
{
    [Inject] private ApiService ApiHelper { get; set; }

    [Inject] private IApplicationNavigationFacade NavigationFacade { get; set; }

    [Inject] private NavigationManager NavigationManager { get; set; }

    [Inject] private ILogger<NavMenu> Logger { get; set; }

    [Inject] private ISelectionPanelService SelectionPanelService { get; set; }

    private string DescLabel { get; set; } = string.Empty;
    private string Name { get; set; } = string.Empty;
    private string NameOfUser { get; set; } = string.Empty;

    /// <summary>
    /// Copies the facade's areas into a new list on every access. With no facade or no areas it
    /// yields an empty list, and the selector then has no options.
    /// </summary>
    private List<string> AvailableAreas => NavigationFacade?.Areas?.ToList() ?? new List<string>();

    private string CurrentBreadcrumb
    {
        get
        {
            var area = NavigationFacade?.CurrentArea;
            // Name of the first item flagged IsHighlighted, or null when none is flagged or the
            // facade has no items.
            var highlightedItem = NavigationFacade?.Items?.FirstOrDefault(x => x.IsHighlighted)?.Name;
            // Without a current area the breadcrumb is empty even if an item is highlighted. With
            // area Pflege and item Doku the result is "Pflege › Doku", and with no highlighted
            // item it is just "Pflege".
            if (string.IsNullOrEmpty(area))
            {
                return string.Empty;
            }

            return !string.IsNullOrEmpty(highlightedItem)
                ? $"{area} › {highlightedItem}"
                : area;
        }
    }

    private string SelectedArea
    {
        get => NavigationFacade?.CurrentArea ?? string.Empty;
        set
        {
            // Applies only a real change to a known area. Setting the current area again, or a
            // value not in Areas, leaves the facade untouched.
            if (NavigationFacade != null &&
                NavigationFacade.CurrentArea != value &&
                NavigationFacade.Areas.Contains(value))
            {
                Console.WriteLine("Change to: " + value);
                NavigationFacade.ApplyArea(value);
            }
        }
    }

    protected override async Task OnInitializedAsync()
    {
        // NameOfUser is loaded once here and is not refreshed on location changes.
        if (ApiHelper != null) { NameOfUser = await ApiHelper.GetNameOfUser(); }
        // DescLabel and Name stay empty until the first location change after initialisation,
        // since only UpdateValuesInNavBar fills them.
        if (NavigationManager != null) { NavigationManager.LocationChanged += UpdateValuesInNavBar; }
        StateHasChanged();
        await base.OnInitializedAsync();
    }

    public void Dispose()
    {
        if (NavigationManager != null) { NavigationManager.LocationChanged -= UpdateValuesInNavBar; }
    }

    private void ToggleAuswahl()
    {
        SelectionPanelService?.Toggle();
    }

    private void UpdateValuesInNavBar(object sender, EventArgs e)
    {
        Logger?.LogDebug("NavMenu UpdateValuesInNavBar {area}", NavigationFacade?.CurrentArea);
        // Fire-and-forget: the handler returns at once, and UpdateDescLabel re-renders on its own
        // when its API call completes.
        _ = UpdateDescLabel();
    }

    private async Task UpdateDescLabel()
    {
        if (NavigationFacade != null && ApiHelper != null)
        {
            // Name is cleared before any lookup, so a missing selection, a non-int id or a failed
            // response all end with an empty name.
            Name = string.Empty;
            // The client lookup takes precedence: when both list-senior and list-adresse features
            // are present, the bar shows the client.
            if (NavigationFacade.Features.Any(x => x == "list-senior"))
            {
                DescLabel = "Klient";
                // Selection values are objects, and only an int id is looked up. Ids of zero or
                // below count as no selection.
                if (NavigationFacade.CurrentSelections.TryGetValue(SelectionType.Client, out var currClientId) &&
                    currClientId is int intId)
                {
                    if (intId <= 0) { Name = string.Empty; }
                    else
                    {
                        var respCli = await ApiHelper.GetNameOfKlient(new int[] { intId });
                        // The second alternative of the response holds the id-to-name map. Any
                        // other alternative, or an id missing from the map, gives an empty name.
                        if (respCli.IsT1)
                        {
                            Name = respCli.AsT1.TryGetValue(intId, out var cliName) ? cliName : string.Empty;
                        }
                        else { Name = string.Empty; }
                    }
                }
            }
            else if (NavigationFacade.Features.Any(x => x == "list-adresse"))
            {
                DescLabel = "Adresse";
                if (NavigationFacade.CurrentSelections.TryGetValue(SelectionType.Address, out var addrId) &&
                    addrId is int intId)
                {
                    if (intId <= 0) { Name = string.Empty; }
                    else
                    {
                        var respAdr = await ApiHelper.GetNameOfAddress(new int[] { intId });
                        // Address names come as id and name pairs, and the pair whose first item
                        // matches the id supplies the name.
                        if (respAdr.IsT1) { Name = respAdr.AsT1.FirstOrDefault(x => x.Item1 == intId)?.Item2 ?? string.Empty; }
                        else { Name = string.Empty; }
                    }
                }
            }
            else
            {
                DescLabel = string.Empty;
                Name = string.Empty;
            }
        }
        // Re-renders even when the facade or the API service is missing; label and name then keep
        // their previous values.
        StateHasChanged();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        BuildDesktopBar(builder);
        // Sequence 49 sits between the desktop bar's 0 to 48 and the mobile bar's 50 to 62. This
        // keeps the numbers unique and ascending across the helper methods that share this
        // builder.
        builder.AddMarkupContent(49, "\n\n");
        BuildMobileBar(builder);
    }

    private void BuildDesktopBar(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "hidden lg:block");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "max-w-480 navbar bg-base-100 shadow-sm p-3 px-8 border-gray-300 border-b border-x rounded-b-lg");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "navbar-start w-80 shrink-0");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "grid grid-cols-1");
        // Without a name, the whole block is replaced by a non-breaking space placeholder, so
        // DescLabel is never shown on its own.
        if (string.IsNullOrWhiteSpace(Name))
        {
            builder.AddMarkupContent(8, "<label class=\"text-sm/4 text-gray-900\">&nbsp;</label>");
        }
        else
        {
            builder.OpenElement(9, "label");
            builder.AddAttribute(10, "class", "text-sm/4 font-semibold text-gray-900");
            builder.AddContent(11, DescLabel);
            builder.CloseElement();
            builder.AddMarkupContent(12, "\n                ");
            builder.OpenElement(13, "label");
            builder.AddAttribute(14, "class", "text-sm/4 text-gray-900");
            builder.AddContent(15, Name);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(16, "\n\n    ");

        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "navbar-center flex-1 overflow-x-auto mx-4 flex justify-start md:justify-center [scrollbar-width:none] [&::-webkit-scrollbar]:hidden");
        // NavComponent gets no parameters, so IsDrawer stays false and its items lay out
        // horizontally.
        builder.OpenComponent<NavComponent>(19);
        builder.CloseComponent();
        builder.CloseElement();

        builder.AddMarkupContent(20, "\n\n    ");

        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "navbar-end w-auto shrink-0");
        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "tdheader-height flex flex-row items-center gap-2");

        if (!string.IsNullOrEmpty(NameOfUser))
        {
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "grid grid-cols-1 mr-4 text-right");
            builder.AddMarkupContent(27, "<label class=\"text-sm/4 font-semibold text-gray-900\">Nutzer</label>\n                    ");
            builder.OpenElement(28, "label");
            builder.AddAttribute(29, "class", "text-sm/4 text-gray-900");
            builder.AddContent(30, NameOfUser);
            builder.CloseElement();
            builder.CloseElement();
        }

        if (NavigationFacade != null)
        {
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "flex flex-col");
            builder.AddMarkupContent(33, "<label>Bereich:</label>\n                    ");
            // BuildAreaSelect uses sequence numbers 34 to 41, which fit between this block's 33
            // and the help link's 42.
            BuildAreaSelect(builder);
            builder.CloseElement();
        }

        builder.AddMarkupContent(42, "<a href=\"https://help.example/\" target=\"blank\"><svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"none\" viewBox=\"0 0 24 24\" stroke-width=\"1.5\" stroke=\"currentColor\" class=\"size-6 hover:stroke-primary\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M9.879 7.519c1.171-1.025 3.071-1.025 4.242 0 1.172 1.025 1.172 2.687 0 3.712-.203.179-.43.326-.67.442-.745.361-1.45.999-1.45 1.827v.75M21 12a9 9 0 1 1-18 0 9 9 0 0 1 18 0Zm-9 5.25h.008v.008H12v-.008Z\"></path></svg></a>\n\n            ");

        // Posts to the logout endpoint as a plain HTML form. The AntiforgeryToken component inside
        // adds the antiforgery field to what is submitted.
        builder.OpenElement(43, "form");
        builder.AddAttribute(44, "action", "logout");
        builder.AddAttribute(45, "method", "post");
        builder.AddAttribute(46, "formname", "logout");
        builder.AddMarkupContent(47, "<button type=\"submit\" class=\"mx-1 mt-[3px]\"><svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"none\" viewBox=\"0 0 24 24\" stroke-width=\"1.5\" stroke=\"currentColor\" class=\"size-6 hover:stroke-primary\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M15.75 9V5.25A2.25 2.25 0 0 0 13.5 3h-6a2.25 2.25 0 0 0-2.25 2.25v13.5A2.25 2.25 0 0 0 7.5 21h6a2.25 2.25 0 0 0 2.25-2.25V15m3 0 3-3m0 0-3-3m3 3H9\"></path></svg></button>\n                ");
        builder.OpenComponent<AntiforgeryToken>(48);
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildAreaSelect(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentSelect<string>>(34);
        builder.AddComponentParameter(35, "Items", AvailableAreas);
        // Areas are plain strings, so the same identity projection serves as option value and
        // display text.
        builder.AddComponentParameter(36, "OptionValue", (Func<string, string>)(x => x));
        builder.AddComponentParameter(37, "OptionText", (Func<string, string>)(x => x));
        builder.AddComponentParameter(38, "Width", "10rem");
        builder.AddComponentParameter(39, "Value", SelectedArea);
        // A picked value goes through the SelectedArea setter, which forwards it only if it is a
        // known, different area. The shown value is read back from the facade's CurrentArea on the
        // next render.
        builder.AddComponentParameter(40, "ValueChanged", EventCallback.Factory.Create<string>(this, value => SelectedArea = value));
        builder.AddComponentParameter(41, "ValueExpression", (Expression<Func<string>>)(() => SelectedArea));
        builder.CloseComponent();
    }

    private void BuildMobileBar(RenderTreeBuilder builder)
    {
        builder.OpenElement(50, "div");
        builder.AddAttribute(51, "class", "flex lg:hidden navbar bg-base-100 shadow-sm px-2 border-gray-300 border-b rounded-b-lg gap-2");
        // The label is tied to the element with id nav-drawer through its for attribute.
        builder.AddMarkupContent(52, "<label for=\"nav-drawer\" class=\"btn btn-ghost btn-sm p-2\"><svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"none\" viewBox=\"0 0 24 24\" stroke-width=\"1.5\" stroke=\"currentColor\" class=\"size-5\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M3.75 6.75h16.5M3.75 12h16.5m-16.5 5.25h16.5\"></path></svg></label>\n\n    ");

        builder.OpenElement(53, "button");
        builder.AddAttribute(54, "class", "flex-1 text-left min-w-0 px-1");
        // Tapping the name and breadcrumb toggles the selection panel.
        builder.AddAttribute(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleAuswahl));

        builder.OpenElement(56, "div");
        builder.AddAttribute(57, "class", "text-sm font-semibold text-gray-900 truncate");
        // A non-breaking space keeps the first line present when there is no name.
        builder.AddContent(58, string.IsNullOrWhiteSpace(Name) ? "\u00A0" : Name);
        builder.CloseElement();

        builder.AddMarkupContent(59, "\n        ");

        builder.OpenElement(60, "div");
        builder.AddAttribute(61, "class", "text-xs text-gray-500 truncate");
        builder.AddContent(62, CurrentBreadcrumb);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }
}
