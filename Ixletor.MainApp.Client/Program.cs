/*
 * Configures and starts the WebAssembly client. It sets up a named HttpClient aimed at the host's
 * base address, singletons for navigation, API access, messaging, dialogs, toasts and selections,
 * and the Fluent UI components. The localStorage JavaScript module is imported before the host is
 * built, and the navigation facade is initialized before RunAsync, so it is ready when rendering
 * begins.
 */
using System.Runtime.InteropServices.JavaScript;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using static Microsoft.FluentUI.AspNetCore.Components.ServiceCollectionExtensions;
using Ixletor.MainApp.Client.Components;
using Ixletor.MainApp.Client.Services;

var builder = WebAssemblyHostBuilder.CreateDefault(args);
var baseAddress = builder.HostEnvironment.BaseAddress;

builder.Services.AddHttpClient("mainApi", c => c.BaseAddress = new Uri(baseAddress));
builder.Services.AddSingleton(new ApplicationNavigationConfig(baseAddress));
builder.Services.AddSingleton<INavigationItemsProvider, NavigationItemsProvider>();
builder.Services.AddSingleton<IApplicationNavigationFacade, ApplicationNavigationFacade>();
// The singleton ApiService keeps this one mainApi client for the whole app lifetime.
builder.Services.AddSingleton(sp => new ApiService(sp.GetRequiredService<IHttpClientFactory>().CreateClient("mainApi")));
builder.Services.AddSingleton<IMessageService, MessageService>();
builder.Services.AddSingleton<IDialogManager, DialogService>();
builder.Services.AddSingleton<IToastService, ToastServiceOwn>();
builder.Services.AddSingleton<SelectionListService>();
builder.Services.AddSingleton<ISelectionPanelService, SelectionPanelService>();
builder.Services.AddFluentUIComponents();

await JSHost.ImportAsync("LocalStorage", "../js/localStorage.js");
var host = builder.Build();
await host.Services.GetRequiredService<IApplicationNavigationFacade>().Initialize();
await host.RunAsync();
