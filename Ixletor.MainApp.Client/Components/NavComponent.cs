/*
 * Renders the facade's navigation items as a list of buttons, laid out horizontally by default or
 * vertically when IsDrawer is set. Clicking a button applies that item through the facade and
 * re-renders, and the item flagged IsHighlighted gets the selected style. Location changes also
 * trigger a re-render, and Dispose removes that subscription.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using System.Threading.Tasks;
using Ixletor.MainApp.Client.Services;

namespace Ixletor.MainApp.Client.Components;

public class NavComponent : ComponentBase, IDisposable
{
    [Inject] private NavigationManager NavigationManager { get; set; }

    [Inject] private IApplicationNavigationFacade NavigationFacade { get; set; }

    [Parameter]
    public bool IsDrawer { get; set; } = false;

    /// <summary>
    /// Falls back to an empty array when the facade or its Items is null, so the render loop then
    /// emits an empty list.
    /// </summary>
    private ApplicationNavigationItem[] NavigationItems => NavigationFacade?.Items ?? [];

    protected override async Task OnInitializedAsync()
    {
        NavigationManager.LocationChanged += NavigationManagerOnLocationChanged;
        await base.OnInitializedAsync();
    }

    private void NavigationManagerOnLocationChanged(object sender, LocationChangedEventArgs e)
    {
        StateHasChanged();
    }

    public void Dispose()
    {
        NavigationManager.LocationChanged -= NavigationManagerOnLocationChanged;
    }

    private void ChangeMenu(ApplicationNavigationItem item)
    {
        NavigationFacade?.ApplyItem(item.Id);
        StateHasChanged();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var orientation = IsDrawer ? "menu-vertical" : "menu-horizontal";

        builder.OpenElement(0, "ul");
        builder.AddAttribute(1, "class", $"menu {orientation} flex-nowrap gap-1 mx-auto md:mx-0");

        foreach (var item in NavigationItems)
        {
            builder.OpenElement(2, "li");
            builder.OpenElement(3, "button");
            builder.AddAttribute(4, "type", "button");
            builder.AddAttribute(5, "class", item.IsHighlighted ? "nav-main-item-selected rounded-none" : "nav-main-item");
            // The lambda captures the loop variable item, so each button applies its own item's
            // Id.
            builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangeMenu(item)));
            builder.AddContent(7, item.Name);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
