/*
 * Submits the Blazor login page in one of two modes chosen by Mode: a password form post, or a
 * passkey sign-in driven through Fido2NetLib types. HandleLogin checks the inputs, picks the path
 * and hands any server result to NavigationManager.HandleSignInAsync. The passkey path runs in
 * AssertAsync: it fetches assertion options from the server, runs the browser ceremony through JS
 * interop, then posts the authenticator's answer back.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using Blazored.LocalStorage;
using Fido2NetLib;
using Fido2NetLib.Objects;
using Microsoft.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.JSInterop;
using Ixletor.Identity.Client.Models;

namespace Ixletor.Identity.Client.Pages;

public partial class Login
{
    [Inject] protected ILocalStorageService Storage { get; set; }
    [Inject] public NavigationManager NavigationManager { get; set; }
    [Inject] HttpClient httpClient { get; set; }
    [Inject] ISnackbar? Snackbar { get; set; } = default!;
    [Inject] IConfiguration Configuration { get; set; }
    [Inject] IJSRuntime JSRuntime { get; set; }
    /// <summary>
    /// Read from configuration on every access; GetRequiredSection throws if the "Identity" section
    /// is absent.
    /// </summary>
    protected string BaseUrl => Configuration.GetRequiredSection("Identity").Get<IdentitySettings>()!.Url;

    private bool _usernameFocused;
    private string? _username = null;
    private string? _password = null;
    private static readonly JsonSerializerOptions Options = new() {PropertyNamingPolicy = JsonNamingPolicy.CamelCase};
    /// <summary>
    /// Only "passwordless" selects the passkey path; any other value is handled as password login.
    /// </summary>
    private string Mode { get; set; } = "passwordless";
    private bool RoamingRequested { get; set; } = false;
    
    private void FocusUsername()
    {
        _usernameFocused = true;
        // Setting the flag and re-rendering turns the span into an input so it can be focused.
        StateHasChanged(); // превратит <span> в <input> и можно будет фокусировать
    }

    private async Task HandleLogin()
    {
        if (string.IsNullOrEmpty(_username))
        {
            Snackbar?.Add("Пожалуйста, введите логин.");
            return;
        }

        if (Mode == "passwordless")
        {
            // The passkey path runs only when the server reports an existing passkey for this
            // username.
            var flags = await StateService.GetPasskeyFlagsAsync(_username);

            if (flags.exists != true)
            {
                // The snackbar action only switches Mode to password; the user has to submit again
                // to sign in.
                Snackbar?.Add("У вас нет действующего ключа для входа без пароля.", Severity.Warning, null,
                    "Использовать пароль для входа", onClick: _ =>
                    {
                        Mode = "password";
                        return Task.CompletedTask;
                    });
            }
            else
            {
                // The first assertion request is sent with a null body.
                var loginResult = await AssertAsync<CredentialDTO>(null);
                if (loginResult is not null)
                {
                    // A successful passkey sign-in goes to "/", while the password path below uses
                    // HandleSignInAsync's default target.
                    await NavigationManager.HandleSignInAsync(loginResult, RoamingRequested, "/");
                }
            }
        }
        else // mode == "password"
        {
            if (string.IsNullOrEmpty(_password))
            {
                Snackbar?.Add("Пожалуйста, введите пароль.");
                return;
            }

            var loginResult =
                await httpClient.PostAsJsonAsync<ILoginResultMarker>(
                    $"{BaseUrl}/account/login/password",
                    new CredentialDTO() {UserName = _username, Password = _password});
            // A null deserialized result is the only failure case handled here.
            if (loginResult is null)
            {
                Snackbar?.Add("Ошибка входа, пожалуйста, проверьте логин/пароль.");
            }
            else
            {
                await NavigationManager.HandleSignInAsync(loginResult, RoamingRequested);
            }
        }
    }

    [JsonSerializable(typeof(LoginResult))]
    [JsonSerializable(typeof(AssertionOptions))]
    [JsonSerializable(typeof(AuthenticatorAssertionRawResponse))]
    [JsonSerializable(typeof(AuthenticatorAttestationRawResponse))]
    [JsonSerializable(typeof(CredentialCreateOptions))]
    private partial class OwnSerializerContext : JsonSerializerContext;

    private async Task<LoginResult?> AssertAsync<TRequest>(TRequest? request)
    {
        var loginResult = await httpClient.PostAsJsonAsync<ILoginResultMarker>(
            $"{BaseUrl}/account/login/assert", request);

        // Any result other than FidoLoginResult, null included, shows the error and ends the
        // passkey attempt with null.
        if (loginResult is not FidoLoginResult)
        {
            Snackbar?.Add("Ошибка входа, пожалуйста, проверьте логин/пароль.");
            return null;
        }

        var fidoLoginResult = loginResult as FidoLoginResult;
        var options = AssertionOptions.FromJson(fidoLoginResult?.Options!);
        // Stores true when the server's options carry no username, so later code can tell a
        // username-less assertion apart.
        await Storage.SetItemAsync("fidoUsernameless", options.Username == null);
        var parseOptions = Options;
        parseOptions.TypeInfoResolver =
                                       JsonTypeInfoResolver.Combine(OwnSerializerContext.Default,
                  new DefaultJsonTypeInfoResolver());
        // Extensions are parsed from their JSON string into a JsonObject so the JS side gets an
        // object, and RpId is cleared before the call; the second argument tells the script
        // whether passwordless mode is active.
        var response = await JSRuntime.InvokeAsync<AuthenticatorAssertionRawResponse>(
            "MAE_FIDO2_Login", [
                options! with {Extensions = options?.Extensions != null ? JsonObject.Parse(options.Extensions) : null, RpId = null},
                Mode == "passwordless"
            ]);
        // The raw authenticator response is wrapped as a PublicKeyCredential, reusing its Id and
        // Type, and the server's reply becomes the method's result.
        return await httpClient.PostAsJsonAsync<LoginResult>($"{BaseUrl}/account/login/assert/response",
            new PublicKeyCredential {Response = response, Id = response.Id, Type = response.Type});
    }
}
