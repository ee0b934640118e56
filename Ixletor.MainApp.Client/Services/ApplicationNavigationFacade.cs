/*
 * Keeps the app's current navigation area, item and entity selections in step with the browser
 * URL. Initialize loads the navigation items and registers a location-changing handler, so each
 * URL change is parsed by SetValuesFromUrl into area, item and selection state. The Apply methods
 * and TryToApplyView change that state from the UI side and then call SetExpectedUri, which
 * rebuilds the item's URL from its route template and navigates there when it differs.
 * _expectedUri links the two directions: a navigation the facade starts itself is recorded there
 * so that parsing it again is skipped. Items are identified throughout by their index in the
 * resolved array.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components;
using Ixletor.Shared.Models;

namespace Ixletor.MainApp.Client.Services
{
    public class ApplicationNavigationFacade : IDisposable, IApplicationNavigationFacade
    {
        private NavigationManager _navigationManager;
        private INavigationItemsProvider _navItemsProvider;
        private ApplicationNavigationConfig _navConfig;
        private ILogger<ApplicationNavigationFacade> _logger;
        /// <summary>
        /// Holds the URI last passed to NavigateTo by SetExpectedUri, so SetValuesFromUrl can
        /// recognise and skip that navigation; empty when SetExpectedUri found no navigation
        /// necessary.
        /// </summary>
        string _expectedUri;
        /// <summary>
        /// Empty until Initialize finishes; every item id handled by this class is an index into
        /// this array.
        /// </summary>
        NavigationItem[] _navItems;
        /// <summary>
        /// Null until Initialize runs, which is why Dispose uses a null-conditional call.
        /// </summary>
        IDisposable _locationChangingHandler;

        public ApplicationNavigationFacade(
            NavigationManager navigationManager,
            INavigationItemsProvider navItemsProvider,
            ApplicationNavigationConfig config,
            ILogger<ApplicationNavigationFacade> logger)
        {
            _navigationManager = navigationManager;
            _navItemsProvider = navItemsProvider;
            _navConfig = config;
            _logger = logger;

            _expectedUri = string.Empty;
            _navItems = Array.Empty<NavigationItem>();
            _lastSelectedItemOfArea = new Dictionary<string, int?>();
            CurrentArea = string.Empty;
        }

        /// <summary>
        /// Must complete before the other members give meaningful results, since _navItems is empty
        /// until then. The handler is registered first, then the items are resolved, and only then
        /// is the current URL parsed, because parsing needs the items.
        /// </summary>
        public async Task Initialize()
        {
            _locationChangingHandler = _navigationManager.RegisterLocationChangingHandler(OnLocationChanging);
            _navItems = await _navItemsProvider.Resolve();
            SetValuesFromUrl(_navigationManager.Uri);
        }

        public string CurrentArea { get; private set; }
        public int? CurrentItem { get; private set; }

        /// <summary>
        /// Distinct area names across all items; empty before Initialize.
        /// </summary>
        public string[] Areas => _navItems.Select(x => x.Area).Distinct().ToArray();

        public string[] Features => CurrentItem == null ? Array.Empty<string>() : _navItems[CurrentItem.Value].Features;

        Dictionary<SelectionType, object> _currentSelection = new Dictionary<SelectionType, object>();

        /// <summary>
        /// Each call makes a new read-only wrapper around the dictionary held at that moment;
        /// SetValuesFromUrl replaces that dictionary wholesale rather than editing it.
        /// </summary>
        public ReadOnlyDictionary<SelectionType, object> CurrentSelections => new ReadOnlyDictionary<SelectionType, object>(_currentSelection);

        /// <summary>
        /// Only items of CurrentArea are returned, but each Id is the index in the full array, not
        /// the position in this result, so it can be passed straight to ApplyItem.
        /// </summary>
        public ApplicationNavigationItem[] Items => _navItems
            .Where(x => x.Area == CurrentArea)
            .Select(x => new ApplicationNavigationItem(
                       _navItems.IndexOf(x),
                       x.Name,
                       CurrentItem == null ? false : CurrentItem == _navItems.IndexOf(x)
                       ))
            .ToArray()
            ;
        public string Uri => _navigationManager.Uri;


        public string FrontendUri
        {
            get
            {
                if (CurrentItem == null)
                    return string.Empty;

                foreach (var item in _navItems[CurrentItem.Value].SelectionTypes)
                {
                    // The first missing type, in SelectionTypes order, decides which prompt is
                    // returned.
                    if (!CurrentSelections.TryGetValue(item, out var selValue) || selValue == null)
                    {
                        switch (item)
                        {
                            case SelectionType.Senior:
                                return "Bitte wählen Sie einen Klienten aus der Liste aus!";
                            case SelectionType.Adresse:
                                return "Bitte wählen Sie eine Person aus der Adressliste aus!";
                            case SelectionType.Pfleger:
                                return "Bitte wählen Sie einen Mitarbeiter aus der Liste aus!";
                            default:
                                return "Eine Auswahl ist notwendig!";
                        }
                    }
                }

                Uri uri = new Uri(_navigationManager.Uri);
                string uriSchemeHost = uri.Scheme + "://" + uri.Host;
                return GetCurrentItemUri(uriSchemeHost);
            }
        }

        /// <summary>
        /// Adds or overwrites each given pair; keys not passed keep their values. Null values are
        /// stored as well, and FrontendUri treats them as missing. May navigate through
        /// SetExpectedUri.
        /// </summary>
        public void ApplySelection(params KeyValuePair<SelectionType, object>[] selection)
        {
            foreach (KeyValuePair<SelectionType, object> item in selection)
            {

                if (_currentSelection.ContainsKey(item.Key))
                {
                    _currentSelection[item.Key] = item.Value;
                }
                else
                {
                    _currentSelection.Add(item.Key, item.Value);
                }
            }

            SetExpectedUri();
        }

        /// <summary>
        /// The area is matched case-insensitively and stored with the casing from the items; an
        /// unknown area leaves CurrentArea empty and returns false. The item name is matched
        /// case-sensitively, only among the current area's items. Unlike ApplyItem, this does not
        /// record the item as last selected for its area.
        /// </summary>
        public bool TryToApplyView(string area, string itemName, params KeyValuePair<SelectionType, object>[] selection)
        {
            if (CurrentArea != area)
            {
                var areaItem = _navItems.FirstOrDefault(x => x.Area.Equals(area, StringComparison.OrdinalIgnoreCase));
                CurrentArea = areaItem?.Area ?? string.Empty;
            }

            if (string.IsNullOrEmpty(CurrentArea))
                return false;

            // Items is rebuilt on every access, so the list is computed twice on this path.
            if (Items.Any(x => x.Name == itemName))
                CurrentItem = Items.First(x => x.Name == itemName).Id;
            else
                return false;

            ApplySelection(selection);

            return true;
        }

        /// <summary>
        /// Does nothing when the area is already current (ordinal comparison). Otherwise restores
        /// the item last chosen for that area through ApplyItem, else the area's first item; an
        /// unknown area gives an empty CurrentArea and a null item.
        /// </summary>
        public void ApplyArea(string area)
        {
            if (CurrentArea != area)
            {
                var areaItem = _navItems.FirstOrDefault(x => x.Area.Equals(area, StringComparison.OrdinalIgnoreCase));
                CurrentArea = areaItem?.Area ?? string.Empty;
                CurrentItem = _lastSelectedItemOfArea.TryGetValue(CurrentArea, out var currItem) ? currItem : null;
                CurrentItem ??= Items.FirstOrDefault()?.Id;

                SetExpectedUri();
            }
        }

        /// <summary>
        /// A null or out-of-range id clears the item but keeps the current area. A valid id
        /// switches to that item's area and records it as the area's last selection, which
        /// ApplyArea and SetValuesFromUrl later fall back to.
        /// </summary>
        public void ApplyItem(int? id)
        {
            if (id == null || id < 0 || id >= _navItems.Length)
            {
                CurrentItem = null;
            }
            else
            {
                var navItem = _navItems[id.Value];
                CurrentArea = navItem.Area;
                // TryAdd fails when the area already has an entry, which is then overwritten.
                if (!_lastSelectedItemOfArea.TryAdd(navItem.Area, id))
                {
                    _lastSelectedItemOfArea[navItem.Area] = id;
                }
                CurrentItem = id;
            }
            SetExpectedUri();
        }

        readonly Dictionary<string, int?> _lastSelectedItemOfArea;

        private string GetCurrentItemUri(string baseUri)
        {
            if (CurrentItem == null)
                return baseUri;

            var navItem = _navItems[CurrentItem.Value];
            string result = baseUri.TrimEnd('/') + "/" + navItem.RouteTemplate.TrimStart('/');

            foreach (var selPattern in _selectionPatternMap)
            {
                if (result.Contains(selPattern.Value, StringComparison.OrdinalIgnoreCase))
                {

                    var replace = CurrentSelections.TryGetValue(selPattern.Key, out var selValue) ?
                        $"{selValue}"
                        : string.Empty;
                    result = result.Replace(selPattern.Value, replace, StringComparison.OrdinalIgnoreCase);
                }
            }

            return result;
        }

        /// <summary>
        /// Placeholder text per selection type as it must appear in route templates; placeholders
        /// not listed here stay in the URL as they are.
        /// </summary>
        Dictionary<SelectionType, string> _selectionPatternMap = new Dictionary<SelectionType, string>()
        {
            { SelectionType.Senior, "{SeniorId:int}" },
            { SelectionType.Pfleger, "{PflegerId:int}" },
            { SelectionType.Adresse, "{AdresseId:int}" }
        };


        /// <summary>
        /// _expectedUri is cleared first so it stays set only when a navigation is actually
        /// started. The target is built from the configured BaseUrl, not from the browser host as
        /// in FrontendUri, and no navigation happens when it equals the current Uri.
        /// </summary>
        private void SetExpectedUri()
        {
            _expectedUri = string.Empty;
            string newUri = GetCurrentItemUri(_navConfig.BaseUrl);
            if (!object.Equals(Uri, newUri))
            {
                _expectedUri = newUri;
                _navigationManager.NavigateTo(newUri);
            }
        }

        /// <summary>
        /// Never cancels the change; it only re-derives the state from the target location.
        /// </summary>
        private ValueTask OnLocationChanging(LocationChangingContext context)
        {
            var targetUri = context.TargetLocation;
            SetValuesFromUrl(targetUri);
            return ValueTask.CompletedTask;
        }

        /// <summary>
        /// Skipped when the URI equals a non-empty _expectedUri. Otherwise the first item whose
        /// GetSelectionValues result is non-null counts as the match, trying items of the current
        /// area first while keeping the original order within each group. The match's non-null
        /// values replace the whole selection. Without a match the area falls back to the first
        /// area and the item to that area's last selection or first item, with the selection left
        /// as it was. Ends with SetExpectedUri, which may navigate again.
        /// </summary>
        private void SetValuesFromUrl(string uri)
        {
            _logger.LogDebug("SetValuesFromUrl: {uri}", uri);

            int? areaItemFound = null;
            string areaFoundName = string.Empty;

            if (string.IsNullOrEmpty(_expectedUri) || !object.Equals(_expectedUri, uri))
            {

                foreach (var navItem in _navItems.OrderBy(x => x.Area == CurrentArea ? 0 : 1))
                {
                    var selectionValues = navItem.GetSelectionValues(uri);
                    if (selectionValues != null)
                    {
                        _currentSelection = selectionValues.Where(x => x.Value != null).ToDictionary(x => x.Key, x => x.Value);
                        areaFoundName = navItem?.Area ?? string.Empty;
                        areaItemFound = _navItems.IndexOf(navItem);
                        break;
                    }
                }

                if (string.IsNullOrEmpty(areaFoundName))
                {
                    CurrentArea = Areas.FirstOrDefault() ?? string.Empty;
                }
                else
                {
                    CurrentArea = areaFoundName;
                }

                // Items.First cannot run empty here, because CurrentArea is always the area of an
                // existing item at this point.
                if (!string.IsNullOrEmpty(CurrentArea) && !areaItemFound.HasValue)
                {
                    CurrentItem = _lastSelectedItemOfArea.TryGetValue(CurrentArea, out var currItem) ? currItem : Items.First().Id;
                }
                else
                {
                    CurrentItem = areaItemFound;
                }

                SetExpectedUri();
            }
        }

        public void Dispose()
        {
            _locationChangingHandler?.Dispose();
        }
    }
}
