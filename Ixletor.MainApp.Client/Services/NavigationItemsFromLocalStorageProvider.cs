/*
 * Supplies navigation items from JSON cached in browser local storage under a key of "nav_items_"
 * plus a suffix. When nothing is stored or the entry cannot be read, an empty array is returned
 * rather than an exception.
 */
using Microsoft.Extensions.Logging;
using System.Text.Json;
using Ixletor.MainApp.Client.Helpers;
using Ixletor.Shared.Models;

namespace Ixletor.MainApp.Client.Services
{


    public class NavigationItemsFromLocalStorageProvider : INavigationItemsProvider
    {
        private ILogger<NavigationItemsFromLocalStorageProvider> _logger;

        public NavigationItemsFromLocalStorageProvider(ILogger<NavigationItemsFromLocalStorageProvider> logger)
        {
            _logger = logger;
        }

        public Task<NavigationItem[]> Resolve()
        {
            // Resolve always reads with this same fixed suffix.
            var sub = "1";
            return Task.FromResult<NavigationItem[]>(GetNavItemsFromCache(sub) ?? []);
        }

        /// <summary>
        /// Writes the items in the same key format and JSON shape that GetNavItemsFromCache reads
        /// back.
        /// </summary>
        private void SetStorage(string sub, NavigationItem[] navItems)
        {
            LocalStorageHelper.SetLocalStorage("nav_items_" + sub, JsonSerializer.Serialize(navItems));
        }

        /// <summary>
        /// Gives an empty array for an empty suffix, a missing or empty entry, a JSON "null", or
        /// any exception, which is logged first.
        /// </summary>
        private NavigationItem[] GetNavItemsFromCache(string sub)
        {
            if (!string.IsNullOrEmpty(sub))
            {
                try
                {
                    string itemsJson = LocalStorageHelper.GetLocalStorage("nav_items_" + sub);
                    if (!string.IsNullOrEmpty(itemsJson))
                        return JsonSerializer.Deserialize<NavigationItem[]>(itemsJson) ?? Array.Empty<NavigationItem>();
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, nameof(GetNavItemsFromCache));
                    return Array.Empty<NavigationItem>();
                }
            }
            return Array.Empty<NavigationItem>();
        }
    }
}
