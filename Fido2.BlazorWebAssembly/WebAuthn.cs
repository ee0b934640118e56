/*
 * Bridges Blazor to a browser JavaScript module for WebAuthn. Init imports the module once and
 * keeps its reference, and the other methods call into that reference, so Init must run before
 * them. VerifyAsync sends the assertion options as a JSON string and turns the returned string
 * back into the raw assertion response, using the source-generated serializer context both ways.
 */
namespace Fido2.BlazorWebAssembly;

using System.Text.Json;

using Fido2NetLib;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;

/// <summary>
/// WebAuthn in the browser: navigator.credentials through wwwroot/js/WebAuthn.js, the Fido2 objects
/// passed as JSON through FidoBlazorSerializerContext.
/// </summary>
public class WebAuthn(IJSRuntime jsRuntime)
{
    private IJSObjectReference? _module;

    public async Task Init()
    {
        _module ??= await jsRuntime.InvokeAsync<IJSObjectReference>("import", "./_content/Fido2.BlazorWebAssembly/js/WebAuthn.js");
    }

    public async Task<bool> IsWebAuthnSupportedAsync()
    {
        return await _module!.InvokeAsync<bool>("isWebAuthnSupported");
    }

    public async Task<AuthenticatorAssertionRawResponse> VerifyAsync(AssertionOptions options)
    {
        var json = await _module!.InvokeAsync<string>("verify", JsonSerializer.Serialize(options, FidoBlazorSerializerContext.Default.AssertionOptions));
        return JsonSerializer.Deserialize(json, FidoBlazorSerializerContext.Default.AuthenticatorAssertionRawResponse)!;
    }
}

public static class WebAuthnServiceCollectionExtensions
{
    /// <summary>
    /// A scoped service behaves like a singleton in Blazor WebAssembly, so one cached module
    /// reference serves the whole app.
    /// </summary>
    public static IServiceCollection AddWebAuthn(this IServiceCollection services)
    {
        return services.AddScoped<WebAuthn>();
    }
}
