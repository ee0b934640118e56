/*
 * Builds and runs the WebAssembly host. It registers one shared HttpClient based at the host's
 * base address, so relative calls such as api45/user/... go to the serving origin. It also
 * registers Fluent UI components, WebAuthn and local storage services.
 */
using System.Net.Http.Json;
using Blazored.LocalStorage;
using Fido2.BlazorWebAssembly;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.FluentUI.AspNetCore.Components;
using Ixletor.Identity.Client.Models;

namespace Ixletor.Identity.Client;

internal class Program
{
    private static async Task Main(string[] args)
    {
        var builder = WebAssemblyHostBuilder.CreateDefault(args);

        builder.Services.AddSingleton<HttpClient>(_ => new HttpClient
        {
            BaseAddress = new Uri(builder.HostEnvironment.BaseAddress)
        });

        builder.Services.AddFluentUIComponents();
        builder.Services.AddWebAuthn();

        builder.Services.AddBlazoredLocalStorage();

        await builder.Build().RunAsync();
    }
}
