/*
 * Picks which selection list (senior, address or carer) is shown, based on the feature strings of
 * the navigation facade. OnInitializedAsync subscribes to location changes, address-select
 * requests and panel changes. Each navigation closes the panel and recomputes the available lists,
 * and the chosen option falls back to one that is still available.
 */
using Microsoft.AspNetCore.Components;

namespace Ixletor.MainApp.Client.Components
{

    public partial class AuswahlComponent : ComponentBase
    {
        private bool ShowSenior = false;
        private bool ShowAdresse = false;
        private bool ShowPfleger = false;
        private enum SelectOptions
        {
            None,
            Senior,
            Adresse,
            Pfleger
        }
        [Inject]
        Services.IApplicationNavigationFacade NavigationFacade { get; set; }
        [Inject]
        NavigationManager NavigationManager { get; set; }
        [Inject]
        Services.SelectionListService SelectionListService { get; set; }
        [Inject]
        Services.ISelectionPanelService PanelService { get; set; }
        /// <summary>
        /// Senior is the default choice and the select starts open. SetAvailableLists corrects the
        /// choice if Senior is not available.
        /// </summary>
        private SelectOptions _selectedOption = SelectOptions.Senior;
        private bool _selectOpen = true;
        private bool ShowSelect
        {
            // True when at least one list is available.
            get { return (ShowSenior || ShowAdresse || ShowPfleger); }
        }

        protected override async Task OnInitializedAsync()
        {
            if (NavigationManager is not null)
            {
                NavigationManager.LocationChanged += NavigationManagerOnLocationChanged;
            }
            if (SelectionListService is not null)
            {
                SelectionListService.OnAddrSelectShow += OnAddrSelectShow;
            }
            if (PanelService is not null)
            {
                PanelService.OnChange += OnPanelServiceChanged;
            }
            SetAvailableLists();
            await base.OnInitializedAsync();
        }

        private void OnPanelServiceChanged()
        {
            // InvokeAsync runs the re-render on the component's dispatcher, so the call works
            // whatever context raises OnChange.
            InvokeAsync(StateHasChanged);
        }

        private void ClosePanel() => PanelService?.Close();


        private void OnAddrSelectShow(object? sender, bool show)
        {
            // Requests to hide (show false) are ignored, and so are requests made while the
            // address list is unavailable.
            if (show && IsAvailable(SelectOptions.Adresse))
            {
                _selectedOption = SelectOptions.Adresse;
                _selectOpen = true;
                StateHasChanged();
            }
        }

        private void NavigationManagerOnLocationChanged(object sender, Microsoft.AspNetCore.Components.Routing.LocationChangedEventArgs e)
        {
            PanelService?.Close();
            SetAvailableLists();
        }


        private void SetAvailableLists()
        {
            if (NavigationFacade is not null)
            {
                // A plain feature and its "-multi" variant both enable a list.
                ShowSenior = NavigationFacade.Features.Any(x => x == "list-senior" || x == "list-senior-multi");
                ShowAdresse = NavigationFacade.Features.Any(x => x == "list-adresse" || x == "list-adresse-multi");
                ShowPfleger = NavigationFacade.Features.Any(x => x == "list-pfleger");
            }
            else
            {
                ShowSenior = false;
                ShowAdresse = false;
                ShowPfleger = false;
            }
            // Falls back to the first available option in enum order. For example, if Senior is
            // gone but Adresse and Pfleger remain, Adresse is chosen; if none remain, the choice
            // becomes None.
            if (!IsAvailable(_selectedOption))
            {
                _selectedOption = Enum.GetValues<SelectOptions>()
                    .Where(v => v != SelectOptions.None && IsAvailable(v))
                    .FirstOrDefault(SelectOptions.None);
            }
            StateHasChanged();
        }

        /// <summary>
        /// None and any other value count as unavailable.
        /// </summary>
        private bool IsAvailable(SelectOptions view) => view switch
        {
            SelectOptions.Senior => ShowSenior,
            SelectOptions.Adresse => ShowAdresse,
            SelectOptions.Pfleger => ShowPfleger,
            _ => false
        };
    }

}
