/*
 * Drives a password-change page. On initialization it reads a ReturnUrl query value, keeps it only
 * if it points to this app's own origin, and asks the server for the sign-in state and user name.
 * ChangeHandler checks that the two new entries match, posts the old and new passwords, and clears
 * the inputs. It then shows either the server's error or a success message, redirecting to
 * ReturnUrl first when one survived validation. Errors and success share ErrorText and the
 * HideErrorDialog flag, and HideDialog resets the flag and the inputs together.
 */
using System.Collections.Specialized;
using System.Net.Http.Json;
using System.Web;
using Fido2.BlazorWebAssembly;
using Microsoft.AspNetCore.Components;
using Ixletor.Identity.Client.Models;

namespace Ixletor.Identity.Client.Pages;

public partial class ChangePassword : ComponentBase
{
    private string OldPassword { get; set; } = string.Empty;

    private string NewPassword1 { get; set; } = string.Empty;

    private string NewPassword2 { get; set; } = string.Empty;

    private string ErrorText { get; set; } = string.Empty;

    private bool HideErrorDialog { get; set; } = true;

    private bool Success { get; set; }

    private string Name { get; set; } = string.Empty;

    private string ReturnUrl = string.Empty;

    private bool Prerender = true;

    /// <summary>
    /// Stays NoAcess unless the server reports a logged-in user or a pending default-password
    /// change; logged-in wins when both are set.
    /// </summary>
    private SignInStates SignInState = SignInStates.NoAcess;

    protected override async Task OnInitializedAsync()
    {
        // When no WebAuthn service resolves, initialization stops here: Prerender stays true, and
        // no query parsing or server call happens.
        var webAuthn = serviceProvider.GetService(typeof(WebAuthn));
        if (webAuthn is not WebAuthn _)
        {
            await base.OnInitializedAsync();
            return;
        }

        Prerender = false;

        var currentUri = new UriBuilder(navigationManager.Uri);
        NameValueCollection queryStrings = HttpUtility.ParseQueryString(currentUri.Query);

        ReturnUrl = queryStrings["ReturnUrl"] ?? string.Empty; //this will always be HTTPS scheme
        if (!IsWebReturnUrl(ReturnUrl))
        {
            // Blanking a rejected value makes ChangeHandler skip the redirect.
            ReturnUrl = string.Empty;
        }

        Console.WriteLine(ReturnUrl);
        var userLoginInfo = await httpClient.GetFromJsonAsync<UserLoginInfo>("api45/user/checkSignInState");

        // A null response leaves SignInState and Name at their defaults.
        if (userLoginInfo != null)
        {
            if (userLoginInfo.IsLoggedIn)
            {
                SignInState = SignInStates.SignedIn;
            }
            else if (userLoginInfo.DefaultPasswordChange)
            {
                SignInState = SignInStates.FirstPasswordChange;
            }

            Name = userLoginInfo.Name;
        }
        
        await base.OnInitializedAsync();
    }

    private bool IsWebReturnUrl(string returnUrl)
    {
        if (string.IsNullOrEmpty(returnUrl))
        {
            return false;
        }

        // Backslashes and control characters are rejected because browsers read them differently
        // (as slashes, or drop them), which could turn a path into another host.
        if (returnUrl.Contains('\\') || returnUrl.Any(char.IsControl) || !Uri.TryCreate(new Uri(navigationManager.Uri), returnUrl, out var target))
        {
            return false;
        }

        // Only a target on this origin (scheme, host and port) is followed.
        return Uri.Compare(target, new Uri(navigationManager.BaseUri), UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0;
    }

    void ClearInput()
    {
        OldPassword = string.Empty;
        NewPassword1 = string.Empty;
        NewPassword2 = string.Empty;
        Success = false;

        StateHasChanged();
    }

    void HideDialog()
    {
        HideErrorDialog = true;
        ClearInput();
    }

    async Task ChangeHandler()
    {
        // A mismatch shows the error without calling the server and keeps the inputs as entered.
        if (NewPassword1 != NewPassword2)
        {
            ErrorText = "Die neuen Passwörter müssen übereinstimmen!";
            HideErrorDialog = false;
            return;
        }

        try
        {
            var response = await httpClient.PostAsJsonAsync("api45/user/ChangePassword", new ChangePasswordPostModel
            {
                NewPassword = NewPassword1,
                OldPassword = OldPassword
            });

            // The inputs are cleared as soon as the post returns, whatever the result.
            ClearInput();

            var result = await response.Content.ReadFromJsonAsync<ChangePasswordResult>();
            
            // An unreadable result or a failed change shows the server's error text, which may be
            // empty.
            if (result == null || !result.Succeeded)
            {
                ErrorText = result?.ErrorText ?? string.Empty;
                HideErrorDialog = false;
                return;
            }

            if (result.Succeeded)
            {
                // send back to index
                if (string.IsNullOrEmpty(ReturnUrl) == false)
                {
                    Console.WriteLine("Redirect to Redirect Uri!");
                    // Passing true forces a full page load; the lines below still run and set the
                    // success message.
                    navigationManager.NavigateTo(ReturnUrl, true);
                }

                ErrorText = "Passwort wurde erfolgreich geänert!";
                Success = true;
                HideErrorDialog = false;
            }
        }
        catch (Exception e)
        {
            // Any exception from the post or the JSON read ends up here with a generic message;
            // the inputs are cleared only if the post itself returned.
            Console.WriteLine(e.Message);
            ErrorText = "Das Passwort konnte nicht geändert werden!";
            HideErrorDialog = false;
        }
    }

    public enum SignInStates
    {
        Undefined,
        NoAcess,
        FirstPasswordChange,
        SignedIn
    }
}
