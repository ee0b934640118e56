/*
 * Loads navigation items over HTTP in two steps through the "mainApi" named client: first a list
 * of frontend endpoint URLs from a well-known path, then each endpoint's item array. Requests run
 * one after another, and the results are concatenated in endpoint order.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Ixletor.MainApp.Client.Helpers;
using Ixletor.Shared.Models;

namespace Ixletor.MainApp.Client.Services
{

    public class NavigationItemsProvider : INavigationItemsProvider
    {
        IHttpClientFactory _httpClientFactory;
        private ILogger<NavigationItemsProvider> _logger;

        public NavigationItemsProvider(IHttpClientFactory httpClientFactory, ILogger<NavigationItemsProvider> logger)
        {
            _httpClientFactory = httpClientFactory;
            _logger = logger;
        }

        public async Task<NavigationItem[]> Resolve()
        {
            return await GetNavItemsFromServer();
        }

        private async Task<NavigationItem[]> GetNavItemsFromServer()
        {
            // wellKnowFrontendUrls
            _logger.LogDebug("get wellKnownFrontendUrls");
            // The relative path is resolved against the named client's BaseAddress.
            string[]? frontendUrls = await GetJsonFromApi<string[]>(".well-known/frontend-endpoints");
            // No endpoints, or a failed discovery request, yields an empty item list.
            if (frontendUrls == null || frontendUrls.Length == 0)
                return Array.Empty<NavigationItem>();

            List<NavigationItem> resultList = new List<NavigationItem>();
            // navitems
            foreach (var url in frontendUrls)
            {
                _logger.LogDebug("get navitems from {url}", url);
                NavigationItem[]? arrNavItems = await GetJsonFromApi<NavigationItem[]>(url);

                // An endpoint that fails or returns nothing adds no items; the others are still
                // used.
                if (arrNavItems is not null && arrNavItems.Length != 0)
                {
                    resultList.AddRange(arrNavItems);
                }
            }
            return resultList.ToArray();
        }

        /// <summary>
        /// Any exception, whether network, status or JSON, is logged and turned into default(T),
        /// which is null for the types requested here, so callers test for null instead of
        /// catching.
        /// </summary>
        private async Task<T?> GetJsonFromApi<T>(string url)
        {
            var http = _httpClientFactory.CreateClient("mainApi");

            try
            {
                return await http.GetFromJsonAsync<T>(url);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, nameof(GetJsonFromApi));
                return default;
            }

        }

    }
}
