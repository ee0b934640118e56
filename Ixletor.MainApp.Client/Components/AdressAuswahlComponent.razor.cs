/*
 * Backs the address picker. On start it subscribes to location, selection-id and filter events,
 * refreshes the address filters and loads the entries. Each filter change reloads the entries and
 * re-renders. Picking an entry sets the single address selection or, with the list-adresse-multi
 * feature, toggles it in the shared SelectedAddresses list and notifies the service. Dispose
 * removes the handlers again.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Ixletor.MainApp.Client.Models;
using Ixletor.Shared.Models;

namespace Ixletor.MainApp.Client.Components
{
    public partial class AdressAuswahlComponent : ComponentBase, IDisposable
    {
        [Inject]
        Services.SelectionListService SelectionListService { get; set; }
        [Inject]
        Services.IApplicationNavigationFacade NavigationFacade { get; set; }
        [Inject]
        NavigationManager NavigationManager { get; set; }

        private AddressFilters Filters => SelectionListService.AddressFilters;

        /// <summary>
        /// Re-evaluated on every access, so the current feature set decides between single and
        /// multi selection each time an entry is picked.
        /// </summary>
        private bool Multi => NavigationFacade.Features.Any(x => x == "list-adresse-multi");

        protected override async Task OnInitializedAsync()
        {
            NavigationManager.LocationChanged += OnLocationChanged;
            SelectionListService.OnAddrSelectedIdsChanged += OnSelectedIdsChanged;
            // Filters reads the service property on each access, so subscribing after this await
            // attaches the handler to whatever filter object the service holds once updated.
            await SelectionListService.UpdateAddressFilters();
            Filters.Changed += OnFiltersChanged;
            await SelectionListService.LoadAddressEntries();
        }

        private void OnFiltersChanged(object? sender, EventArgs e) => InvokeAsync(async () =>
        {
            await SelectionListService.LoadAddressEntries();
            StateHasChanged();
        });

        private void OnLocationChanged(object? sender, LocationChangedEventArgs e) => InvokeAsync(StateHasChanged);

        private void OnSelectedIdsChanged(object? sender, EventArgs e) => InvokeAsync(StateHasChanged);

        private bool IsSelected(ListEntry entry) => SelectionListService.SelectedAddress?.Id == entry.Id;

        private void Select(ListEntry entry)
        {
            if (Multi)
            {
                ToggleMulti(entry);
                return;
            }
            SelectionListService.SetAddressEntry(entry);
        }

        private void ToggleMulti(ListEntry entry)
        {
            // RemoveAll returns how many entries matched, and zero means the entry was not
            // selected yet, so it is added. With ids 3 and 5 selected, toggling 5 leaves 3, while
            // toggling 7 gives 3 and 7.
            if (SelectionListService.SelectedAddresses.RemoveAll(x => x.Id == entry.Id) == 0)
            {
                SelectionListService.SelectedAddresses.Add(entry);
            }
            SelectionListService.NotifyOverSelectedAddresses();
        }

        public void Dispose()
        {
            NavigationManager.LocationChanged -= OnLocationChanged;
            SelectionListService.OnAddrSelectedIdsChanged -= OnSelectedIdsChanged;
            Filters.Changed -= OnFiltersChanged;
        }
    }
}
