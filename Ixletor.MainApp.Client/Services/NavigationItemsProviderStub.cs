/*
 * Returns five fixed navigation items whose route templates use the {SeniorId:int},
 * {PflegerId:int} and {AdresseId:int} placeholders that ApplicationNavigationFacade substitutes,
 * so navigation works without a server or local storage.
 */
using Ixletor.Shared.Models;

namespace Ixletor.MainApp.Client.Services;

public class NavigationItemsProviderStub : INavigationItemsProvider
{
    /// <summary>
    /// Stays empty and is separate from what Resolve returns; Resolve builds a new array on every
    /// call.
    /// </summary>
    public NavigationItem[] NavItems { get; } = Array.Empty<NavigationItem>();

    public Task<NavigationItem[]> Resolve()
    {
        return Task.FromResult(new NavigationItem[]
            {
                    new NavigationItem("Name", "Klient", "/v/Klient/Name/{SeniorId:int}", Array.Empty<string>()),
                    new NavigationItem("Stammdaten", "Klient", "/v/Klient/Stammdaten/{SeniorId:int}", Array.Empty<string>()),
                    new NavigationItem("Adresse", "Klient", "/v/Klient/Adresse/{SeniorId:int}", new string[] { "list-adresse" }),
                    new NavigationItem("Name", "Mitarbeiter", "/v/Mitarbeiter/Name/{PflegerId:int}", Array.Empty<string>()),
                    new NavigationItem("Name", "Adresse", "/v/Adresse/Name/{AdresseId:int}", Array.Empty<string>()),
            });
    }
}
