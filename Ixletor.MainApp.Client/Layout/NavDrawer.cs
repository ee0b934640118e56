/*
 * Renders the side drawer: an area selector, a view navigation component, the signed-in user's
 * name and a logout form. Area choice goes through the injected navigation facade, because the
 * selector binds two-way to SelectedArea and its setter forwards real changes to ApplyArea. The
 * user's name is fetched once during initialization. When no facade is injected, only the footer
 * with the name and logout form is rendered.
 */
using Ixletor.MainApp.Client.Components;
using Ixletor.MainApp.Client.Services;

using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.FluentUI.AspNetCore.Components;

using System.Linq.Expressions;

namespace Ixletor.MainApp.Client.Layout;

public class NavDrawer : ComponentBase
{
    /// <summary>
    /// Both services are nullable, and every use is guarded, so the drawer still renders when
    /// either is missing.
    /// </summary>
    [Inject] private ApiService? ApiHelper { get; set; }
    [Inject] private IApplicationNavigationFacade? NavigationFacade { get; set; }

    /// <summary>
    /// Stays empty until GetNameOfUser returns, and an empty value hides the user block.
    /// </summary>
    private string NameOfUser { get; set; } = string.Empty;

    /// <summary>
    /// Builds a new list on each read, so every render passes a fresh copy of the facade's areas.
    /// It is empty when there is no facade.
    /// </summary>
    private List<string> AvailableAreas =>
        NavigationFacade?.Areas.ToList() ?? new List<string>();

    private string SelectedArea
    {
        get => NavigationFacade?.CurrentArea ?? string.Empty;
        // Ignores unchanged values and values not in Areas. For example, choosing the current area
        // or an unknown string leaves the facade untouched.
        set
        {
            if (NavigationFacade is null || NavigationFacade.CurrentArea == value)
                return;
            if (NavigationFacade.Areas.Contains(value))
            {
                NavigationFacade.ApplyArea(value);
            }
        }
    }

    /// <summary>
    /// Blazor renders again after this task completes, so the name appears once the API call
    /// returns.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        if (ApiHelper is not null)
        {
            NameOfUser = await ApiHelper.GetNameOfUser();
        }
        await base.OnInitializedAsync();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed per source position so Blazor's diffing can match elements
        // between renders; keep them unique and stable when editing.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex flex-col h-full bg-base-100 w-72 p-4 gap-4");
        if (NavigationFacade is not null)
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "flex flex-col gap-1");
            builder.AddMarkupContent(4, "<label class=\"text-xs font-semibold text-gray-500 uppercase tracking-wide\">Bereich</label>\n            ");
            builder.OpenComponent<FluentSelect<string>>(5);
            // The same identity function supplies both the display text and the value, so each
            // option shows and submits its raw area string.
            builder.AddComponentParameter(6, "Items", AvailableAreas);
            builder.AddComponentParameter(7, "OptionText", (Func<string, string>)(x => x));
            builder.AddComponentParameter(8, "OptionValue", (Func<string, string>)(x => x));
            builder.AddComponentParameter(9, "Class", "w-full");
            // Value, ValueChanged and ValueExpression together form a two-way binding to
            // SelectedArea; ValueExpression tells form components which property is bound.
            builder.AddComponentParameter(10, "Value", SelectedArea);
            builder.AddComponentParameter(11, "ValueChanged", EventCallback.Factory.Create<string>(this, value => SelectedArea = value));
            builder.AddComponentParameter(12, "ValueExpression", (Expression<Func<string>>)(() => SelectedArea));
            builder.CloseComponent();
            builder.CloseElement();
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "flex flex-col gap-1");
            builder.AddMarkupContent(15, "<label class=\"text-xs font-semibold text-gray-500 uppercase tracking-wide\">Ansicht</label>\n            ");
            builder.OpenComponent<NavComponent>(16);
            builder.AddComponentParameter(17, "IsDrawer", true);
            builder.CloseComponent();
            builder.CloseElement();
        }
        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "mt-auto flex flex-col gap-3 border-t border-gray-200 pt-4");
        // Skipped while the name is still loading or when the API service is absent.
        if (!string.IsNullOrEmpty(NameOfUser))
        {
            builder.OpenElement(20, "div");
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "text-sm font-semibold text-gray-900");
            builder.AddContent(23, NameOfUser);
            builder.CloseElement();
            builder.AddMarkupContent(24, "\n                ");
            builder.AddMarkupContent(25, "<div class=\"text-xs text-gray-500\">Nutzer</div>");
            builder.CloseElement();
        }
        // Posts to the relative "logout" endpoint. The AntiforgeryToken child adds the token field
        // the post needs, and formname identifies this form among others on the page.
        builder.OpenElement(26, "form");
        builder.AddAttribute(27, "action", "logout");
        builder.AddAttribute(28, "method", "post");
        builder.AddAttribute(29, "formname", "logout-drawer");
        builder.AddMarkupContent(30, "<button type=\"submit\" class=\"tdbtn1 w-full\">\n                Abmelden\n            </button>\n            ");
        builder.OpenComponent<AntiforgeryToken>(31);
        builder.CloseComponent();
        builder.CloseElement();
        // Closes the footer div, then the outer drawer div.
        builder.CloseElement();
        builder.CloseElement();
    }

}
