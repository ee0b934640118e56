/*
 * Keeps the carer picker current: it loads the carer entries once on start and re-renders on each
 * location change until disposed.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;

namespace Ixletor.MainApp.Client.Components
{
    public partial class PflegerAuswahlComponent : ComponentBase, IDisposable
    {
        [Inject]
        Services.SelectionListService SelectionListService { get; set; }
        [Inject]
        NavigationManager NavigationManager { get; set; }

        protected override async Task OnInitializedAsync()
        {
            NavigationManager.LocationChanged += OnLocationChanged;
            await SelectionListService.LoadPflegerEntries();
        }

        /// <summary>
        /// Goes through InvokeAsync so the re-render runs on the component's dispatcher rather than
        /// on the event's caller.
        /// </summary>
        private void OnLocationChanged(object? sender, LocationChangedEventArgs e) => InvokeAsync(StateHasChanged);

        public void Dispose()
        {
            NavigationManager.LocationChanged -= OnLocationChanged;
        }
    }
}
