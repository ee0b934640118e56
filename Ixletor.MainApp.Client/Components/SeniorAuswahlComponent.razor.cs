/*
 * Backs the client picker. On start it refreshes the senior filters, loads the entries for the
 * current filters and reloads them on each filter change. Picking an entry sets the single
 * selection or, with the list-senior-multi feature, toggles it in SelectedSeniors. It also listens
 * to messages from the main framed page and re-renders when a RemoveEntryFromSelectionMsg arrives.
 * Dispose removes every subscription it made.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Ixletor.MainApp.Client.Models;
using Ixletor.Shared.Messages;
using Ixletor.Shared.Models;

namespace Ixletor.MainApp.Client.Components
{
    public partial class SeniorAuswahlComponent : ComponentBase, IDisposable
    {
        [Inject]
        Services.SelectionListService SelectionListService { get; set; }
        [Inject]
        Services.IApplicationNavigationFacade NavigationFacade { get; set; }
        [Inject]
        NavigationManager NavigationManager { get; set; }
        [Inject]
        Services.IMessageService MessageService { get; set; }

        private SeniorFilters Filters => SelectionListService.SeniorFilters;

        private bool Multi => NavigationFacade.Features.Any(x => x == "list-senior-multi");

        protected override async Task OnInitializedAsync()
        {
            NavigationManager.LocationChanged += OnLocationChanged;
            MessageService.OnMessageReceivedFromMainIFrame += OnMessage;
            // The update runs before Filters.Changed is subscribed. Since Filters re-reads the
            // service property, the handler attaches to the filter object present after the
            // update, and the load receives that same object.
            await SelectionListService.UpdateSeniorFilters();
            Filters.Changed += OnFiltersChanged;
            await SelectionListService.LoadSeniorEntries(Filters);
        }

        private void OnFiltersChanged(object? sender, EventArgs e) => InvokeAsync(async () =>
        {
            await SelectionListService.LoadSeniorEntries(Filters);
            StateHasChanged();
        });

        private void OnLocationChanged(object? sender, LocationChangedEventArgs e) => InvokeAsync(StateHasChanged);

        // a framed page's remove message takes a client off SeniorListEntries
        private void OnMessage(object? sender, object e)
        {
            if (e is RemoveEntryFromSelectionMsg) InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Compares against the single SelectedSenior only. With no selection the null-conditional
        /// yields null and no entry matches.
        /// </summary>
        private bool IsSelected(ListEntry entry) => SelectionListService.SelectedSenior?.Id == entry.Id;

        private void Select(ListEntry entry)
        {
            if (Multi)
            {
                ToggleMulti(entry);
                return;
            }
            SelectionListService.SetSeniorEntry(entry);
        }

        private void ToggleMulti(ListEntry entry)
        {
            // RemoveAll returning 0 means the client was not in the list, so it is added;
            // otherwise the removal itself is the toggle. NotifyOverSelectedSeniors runs in both
            // cases.
            if (SelectionListService.SelectedSeniors.RemoveAll(x => x.Id == entry.Id) == 0)
            {
                SelectionListService.SelectedSeniors.Add(entry);
            }
            SelectionListService.NotifyOverSelectedSeniors();
        }

        public void Dispose()
        {
            NavigationManager.LocationChanged -= OnLocationChanged;
            MessageService.OnMessageReceivedFromMainIFrame -= OnMessage;
            Filters.Changed -= OnFiltersChanged;
        }
    }
}
