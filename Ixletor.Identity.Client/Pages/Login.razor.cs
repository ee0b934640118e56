/*
 * Blazor login page that lets a user pick a tenant and an account, enter a password, and, if the
 * server asks for it, finish with a FIDO2/WebAuthn assertion. On start it loads the tenant list,
 * restores the last tenant from local storage and loads that tenant's accounts. Changing
 * SelectedTenant starts a new account load. The password dialog's content is driven by
 * loginFormState, which ShowPasswordForm, LoginHandler and BuildDialogContent share. LoginHandler
 * posts the credentials and, depending on the result, runs Fido2Login, navigates to a same-origin
 * ReturnUrl, opens the password change page, or shows an error.
 */
using System.Linq.Expressions;
using System.Net.Http.Json;
using System.Text.Json;
using Blazored.LocalStorage;
using Fido2.BlazorWebAssembly;
using Fido2NetLib;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FluentUI.AspNetCore.Components;
using Ixletor.Identity.Client.Models;

namespace Ixletor.Identity.Client.Pages;

[Route("/wasm/Login")]
public partial class Login : ComponentBase {
    /// <summary>
    /// States of the password dialog; BuildDialogContent picks its markup from the current value,
    /// and WrongPassword reuses the password form with an extra message.
    /// </summary>
    private  enum LoginFormStates {
        PasswordEntry,
        CheckPassowrd,
        LoginError,
        WrongPassword,
        TokenLogin,
    }

    private const string _routeUser = "api45/user";
    private const string _routeCredOptions = "credential-options";
    private const string _routeRegister = "credential";
    private const string _routeAssertionOpts = "assertion-options";
    private const string _routeLogin = "assertion";

    public string[] Tenants { get; set; } = [];
    
    [Inject] private IDialogService dialogService { get; set; } = null!;
    [Inject] private HttpClient httpClient { get; set; } = null!;
    [Inject] private NavigationManager navigationManager { get; set; } = null!;
    private WebAuthn webAuthn {get; set;} = null!;
    private ILocalStorageService localStorage {get; set;} = null!;
    /// <summary>
    /// Local storage key holding the tenant of the last successful account load, so the next visit
    /// preselects it.
    /// </summary>
    private readonly string TenantLocalStorageKey = "Td45IdentityTenant";

    [Inject] private IServiceProvider serviceProvider { get; set; } = null!;
    [Inject] private Microsoft.FluentUI.AspNetCore.Components.DesignTokens.NeutralBaseColor NeutralBaseColor { get; set; } = null!;

    private FluentDialog LoginDialog = null!;
    /// <summary>
    /// Starts in the spinner state; ShowPasswordForm moves to PasswordEntry before the dialog
    /// opens, so an earlier error or spinner is not shown again.
    /// </summary>
    private LoginFormStates loginFormState {get;set;} = LoginFormStates.CheckPassowrd;
    private Entry[] Logins {get;set;} = [];
    private FluentListbox<Entry> LoginListBox = null!;
    private string _selectedTenant = string.Empty;
    private string SelectedTenant {
        get => _selectedTenant;
        set {
            if (_selectedTenant != value) {
                _selectedTenant = value;
                // The old tenant's accounts and the chosen account are cleared at once so they
                // can't be picked or posted while the new list loads.
                Logins = [];
                SelectedLogin = null;
                // The load is not awaited here; FillLogins drops its own answer if the tenant
                // changes again before the request returns.
                _ = FillLogins();

            }
        }
    }
    private Entry? SelectedLogin {get;set;}
    private string TenantQuery = string.Empty;
    private string ReturnUrl = string.Empty;
    private string Password {get;set;} = string.Empty;
    private string ErrorText {get;set;} = string.Empty;

    private bool hidePasswordForm = true;
    /// <summary>
    /// Stays true when WebAuthn or local storage can't be resolved, so the page keeps showing its
    /// loading spinner and never fetches tenants.
    /// </summary>
    private bool PreRendering = true;
    /// <summary>
    /// Web defaults (camelCase names, case-insensitive reading) passed into OwnSerializerContext;
    /// used to read the login result and to post the assertion response.
    /// </summary>
    private readonly JsonSerializerOptions _jsonOptions = new OwnSerializerContext(new JsonSerializerOptions(JsonSerializerDefaults.Web)).Options;

    /// <summary>
    /// Resolves WebAuthn and local storage through GetService, which returns null instead of
    /// throwing when a service isn't registered. Only when both are present does the page read
    /// ReturnUrl from the query, load tenants and pick one.
    /// </summary>
    protected override async Task OnInitializedAsync() {
        if (serviceProvider != null) {
            webAuthn = serviceProvider.GetService<WebAuthn>()!;
            if (webAuthn is not null)
                Console.WriteLine("Got Service Webauthn");
            localStorage = serviceProvider.GetService<ILocalStorageService>()!;
        } 

        if (webAuthn is null  || localStorage is null) {
            await base.OnInitializedAsync();
            return;
        }

        // Clearing PreRendering before the awaits lets the spinner disappear while tenants and
        // accounts are still loading.
        PreRendering = false;
        StateHasChanged();
        var parsed = new Uri(navigationManager.Uri);
        var parsedQuery = System.Web.HttpUtility.ParseQueryString(parsed.Query);

        ReturnUrl = parsedQuery["ReturnUrl"] ?? string.Empty;
        Console.WriteLine(ReturnUrl);
        // A null response body gives an empty tenant array, so Tenants.Length and Any below stay
        // safe.
        Tenants = await httpClient.GetFromJsonAsync<IEnumerable<string>>("api45/Tenant")
            is IEnumerable<string> tenants ? tenants.ToArray() : []; 
        var lastTenant = await localStorage.GetItemAsStringAsync(TenantLocalStorageKey);
        // A stored tenant is used only if it is still in the server's list; otherwise the first
        // tenant is taken, or an empty string when there are none.
        if (!string.IsNullOrEmpty(lastTenant) && Tenants.Any(x => x == lastTenant)) {
            SelectedTenant = lastTenant;
        } else {
            SelectedTenant = Tenants?.FirstOrDefault() ?? string.Empty;
        }
        // The setter's load above is not awaited, so this call makes sure accounts are loaded
        // before initialization ends. If no tenant exists, SelectedTenant stays empty, the setter
        // does nothing, and this call clears Logins.
        await FillLogins();
        await base.OnInitializedAsync();
    }



    protected override async Task OnAfterRenderAsync(bool firstRender) {

        await base.OnAfterRenderAsync(firstRender);
    }

    /// <summary>
    /// Loads the accounts of the selected tenant into Logins and remembers that tenant in local
    /// storage. An empty tenant just clears the list without a request.
    /// </summary>
    private async Task FillLogins() {
        if (string.IsNullOrEmpty(SelectedTenant)){
            Logins = [];
            return;
        }
        // The tenant is captured before the await so the answer can be checked against the
        // selection when it arrives.
        var tenant = SelectedTenant;
        var logins = await httpClient.GetFromJsonAsync<List<Entry>>($"api45/Tenant/{tenant}");
        // An answer for a tenant that is no longer selected is dropped.
        if (tenant != SelectedTenant) { return; }
        Logins = logins?.ToArray() ?? [];
        StateHasChanged();
        // The tenant is stored only after its accounts were loaded and shown.
        await localStorage.SetItemAsStringAsync(TenantLocalStorageKey, SelectedTenant);

    }
    /// <summary>
    /// Displays the Password Form
    /// </summary>
    private void ShowPasswordForm() {
        if (SelectedLogin != null) {
            loginFormState = LoginFormStates.PasswordEntry;
            LoginDialog.Show();
        }

    }
    /// <summary>
    /// Hides the Password Form
    /// </summary>
    private void HidePasswordForm(){
        Password = string.Empty;
        LoginDialog.Hide();
    }
    /// <summary>
    /// Kick of a login attempt to the central service
    /// </summary>
    private async Task LoginHandler() {
        if (SelectedLogin == null) { return; }
        try {
            // Switches the dialog to its spinner; the event callback re-renders when the handler
            // first awaits, so it shows during the request.
            loginFormState = LoginFormStates.CheckPassowrd;
                    var response = await httpClient.PostAsJsonAsync( "api45/user/login", new LoginPostModel
                    {
                        UserId = SelectedLogin.Id,
                        Password = Password,
                        ReturnUrl = ReturnUrl,
                        Tenant = SelectedTenant,
                    });
            // The password is cleared as soon as it is sent, so it doesn't stay in the field
            // whatever the result.
            Password = string.Empty;
            var loginResult  = await response.Content.ReadFromJsonAsync<LoginResult>(_jsonOptions);
            if (loginResult is null || !loginResult.Success){
                if(loginResult?.WrongPassword ?? false) {
                    loginFormState = LoginFormStates.WrongPassword;
                    return;

                }
                // Used when the server gives no message or the body could not be read as a
                // LoginResult.
                ErrorText = loginResult?.ErrorMessage ?? "Ein unbekanter Fehler ist aufgetreten!";
                loginFormState = LoginFormStates.LoginError;
                return;
            }
            if (loginResult.Success && loginResult.Fido2Login)
            {
                loginFormState = LoginFormStates.TokenLogin;
                StateHasChanged();
                
                var fido2Result = await Fido2Login(loginResult.Fido2AssertionOptions);
                // Only a same-origin ReturnUrl is followed; forceLoad true loads it from the
                // server instead of routing inside this app. A successful assertion without a
                // usable ReturnUrl leaves the dialog in its token state.
                if(fido2Result.Success && !string.IsNullOrEmpty(ReturnUrl) && IsLocalUrl(ReturnUrl)){
                    navigationManager.NavigateTo(ReturnUrl,true);
                } else if (fido2Result.Success) {

                } else {
                    // Prefers the assertion's own message, then the password step's message, then
                    // a fixed text.
                    ErrorText = fido2Result.ErrorMessage ?? loginResult?.ErrorMessage ?? "Ein unbekanter Fehler ist beim Token Login aufgetreten!";
                    loginFormState = LoginFormStates.LoginError;
                }
                return;
            }
            if (loginResult.Success)
            {

                Console.WriteLine("Succesful Login");
        
                if (loginResult.NewPassword)
                {
                    // ReturnUrl is escaped so it survives as one query value on the password
                    // change page; this is a client-side navigation.
                    navigationManager.NavigateTo($"wasm/ChangePassword{ (string.IsNullOrEmpty(ReturnUrl) ? string.Empty : "?ReturnUrl=" + Uri.EscapeDataString(ReturnUrl))}", false, false);
                }
                else if (!string.IsNullOrEmpty(ReturnUrl) && IsLocalUrl(ReturnUrl))
                {
                    navigationManager.NavigateTo(ReturnUrl,true);
                }
            }

        } catch (Exception ex)
        {
            // Any failure in the request or in reading the result ends in the error state;
            // ErrorText keeps whatever it held before.
            Console.WriteLine(ex.Message);
            loginFormState = LoginFormStates.LoginError;
            StateHasChanged();
        } 
        
        Password = string.Empty;
        
    }
    /// <summary>
    /// Checks that the url points to the same origin as this application
    /// </summary>
    private bool IsLocalUrl(string url) {
        var origin = new Uri(navigationManager.BaseUri);
        // Backslashes are refused because browsers may read them as slashes, which could turn a
        // path into a link to another host.
        if (url.Contains('\\') || !Uri.TryCreate(origin, url, out var target)) {
            return false;
        }
        return Uri.Compare(target, origin, UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0;
    }
    /// <summary>
    /// Fido2 Login 
    /// </summary>
    private async Task<LoginResult> Fido2Login( AssertionOptions options) {
        // Init must run before the support check and VerifyAsync.
        await webAuthn.Init();
        if (!(await webAuthn.IsWebAuthnSupportedAsync()))
        {
            return new LoginResult {
                Success = false,
                ErrorMessage = "Es wird vom verwendeten Browser kein Webauthn unterstützt!"
            };
        }
        
        LoginResult result;
        try {
            if (options == null)
            {
                Console.WriteLine("Options was null");
            
                return new LoginResult { Success = false };
            }
            Console.WriteLine("Got Options!");
            Console.Write(options.ToJson());
            Console.WriteLine();

            // Asks the browser to sign the challenge in options with a registered authenticator;
            // null means no assertion was produced.
            var authenticatorAssertionRawResponse = await webAuthn.VerifyAsync(options);
            if (authenticatorAssertionRawResponse == null)
            {
                Console.WriteLine("Assertion falied");
            
                return new LoginResult { Success = false };
            }

            Console.WriteLine("Verified now sending Result!");

            // Serialize the assertion response and send it to the server
            var assertionResponse = await httpClient.PostAsJsonAsync("api45/user/assertion", authenticatorAssertionRawResponse, _jsonOptions);
            
            // An empty body counts as failure.
            result =  await assertionResponse.Content.ReadFromJsonAsync<LoginResult>()  ?? new LoginResult { Success = false };
        } catch (Exception ex){
            Console.WriteLine($"Assertion falied with Ex: {ex.Message}");
            result = new LoginResult { Success = false };
        }

        return result;
    }

    /// <summary>
    /// Builds the page by hand with fixed sequence numbers, which Blazor's diffing needs to match
    /// elements between renders. It shows a spinner while PreRendering, the tenant select only when
    /// there are two or more tenants, and the account list with its button only when Logins isn't
    /// empty. The password dialog is always rendered so its reference is captured.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        builder.OpenComponent<FluentDesignTheme>(0);
        builder.AddComponentParameter(1, "Mode", DesignThemeModes.Light);
        builder.AddComponentParameter(2, "CustomColor", "#ff771f");
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "id", "MainPage");
        builder.AddAttribute(5, "class", "min-h-screen min-w-60 flex flex-col justify-start lg:justify-center lg:py-12 px-6 lg:px-8 bg-[url('../background.svg')]");

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "grid grid-cols-1 space-y-3 bg-base-100/50 border-2 border-base-300 rounded-lg w-full shadow-sm max-w-5xl mx-auto lg:px-8 px-2 py-2 place-self-center");
        builder.AddMarkupContent(8, "<div class=\"mx-auto w-full max-w-md\"><h2 class=\"mt-6 text-center text-3xl text-gray-900\">Telbezo-Anmeldung</h2></div>");

        if (PreRendering) {
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "grid grid-cols-1 place-items-center");
            builder.OpenComponent<FluentProgressRing>(11);
            builder.CloseComponent();
            builder.AddMarkupContent(12, "<label>Lade ..</label>");
            builder.CloseElement();
        }

        // With a single tenant there is nothing to choose, so the select is left out and that
        // tenant stays selected.
        if (Tenants.Length > 1) {
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "flex flex-row gap-4 items-center ");
            builder.AddAttribute(15, "style", "width: min(calc(100% - 5rem), 15rem)");
            builder.AddMarkupContent(16, "<label asp-for=\"Tenant\">Mandant:</label>");
            builder.OpenComponent<FluentSelect<string>>(17);
            builder.AddComponentParameter(18, "Items", Tenants);
            builder.AddComponentParameter(19, "Width", "100%");
            builder.AddComponentParameter(20, "Value", SelectedTenant);
            // Writing through the SelectedTenant setter clears the account list and loads the new
            // tenant's accounts.
            builder.AddComponentParameter(21, "ValueChanged", EventCallback.Factory.Create<string>(this, value => SelectedTenant = value));
            builder.AddComponentParameter(22, "ValueExpression", (Expression<Func<string>>)(() => SelectedTenant));
            builder.CloseComponent();
            builder.CloseElement();
        }

        if (Logins.Length != 0) {
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "style", "max-height: 20rem; overflow: auto;");
            builder.OpenComponent<FluentDesignSystemProvider>(25);
            builder.AddComponentParameter(26, "NeutralBaseColor", "#ccfecc");
            builder.AddComponentParameter(27, "ChildContent", (RenderFragment)(listBuilder => {
                listBuilder.OpenComponent<FluentListbox<Entry>>(28);
                listBuilder.AddComponentParameter(29, "Id", "logins");
                listBuilder.AddComponentParameter(30, "Name", "logins");
                // The list shows at most ten rows and scrolls; with 25 accounts, size is
                // Math.Min(10, 25) = 10.
                listBuilder.AddAttribute(31, "size", Math.Min(10, Logins.Length));
                listBuilder.AddComponentParameter(32, "Items", Logins);
                listBuilder.AddComponentParameter(33, "OptionText", (Func<Entry, string>)(x => x?.Name ?? string.Empty));
                // Options are told apart by account Id, so two accounts with the same Name stay
                // distinct.
                listBuilder.AddComponentParameter(34, "OptionValue", (Func<Entry, string>)(x => $"{x?.Id}"));
                listBuilder.AddComponentParameter(35, "Class", "bg-white");
                // A double click opens the password dialog for the selected account, just like the
                // button below.
                listBuilder.AddAttribute(36, "ondblclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowPasswordForm));
                listBuilder.AddComponentParameter(37, "SelectedOption", SelectedLogin);
                listBuilder.AddComponentParameter(38, "SelectedOptionChanged", EventCallback.Factory.Create<Entry>(this, value => SelectedLogin = value));
                listBuilder.AddComponentParameter(39, "SelectedOptionExpression", (Expression<Func<Entry?>>)(() => SelectedLogin));
                listBuilder.AddComponentReferenceCapture(40, value => LoginListBox = (FluentListbox<Entry>)value);
                listBuilder.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenComponent<FluentButton>(41);
            builder.AddComponentParameter(42, "Id", "loginbtn");
            builder.AddComponentParameter(43, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowPasswordForm));
            // The button stays disabled until an account is picked; ShowPasswordForm checks the
            // selection as well.
            builder.AddComponentParameter(44, "Disabled", SelectedLogin == null);
            builder.AddComponentParameter(45, "Appearance", Appearance.Accent);
            builder.AddComponentParameter(46, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddContent(47, "Login")));
            builder.CloseComponent();
        }
        builder.CloseElement();

        builder.OpenElement(48, "div");
        builder.AddAttribute(49, "class", "absolute bottom-0 right-0  font-light p-2");
        // Shows the assembly version in the bottom corner.
        builder.AddContent(50, GetType().Assembly.GetName().Version);
        builder.CloseElement();

        builder.OpenComponent<FluentDialog>(51);
        builder.AddComponentParameter(52, "Modal", true);
        builder.AddComponentParameter(53, "TrapFocus", true);
        builder.AddComponentParameter(54, "PreventScroll", true);
        builder.AddComponentParameter(55, "Style", "--dialog-width: unset; --fill-color: hsl(var(--b1) / 1);");
        builder.AddComponentParameter(56, "Hidden", hidePasswordForm);
        builder.AddComponentParameter(57, "HiddenChanged", EventCallback.Factory.Create<bool>(this, value => hidePasswordForm = value));
        builder.AddComponentParameter(58, "ChildContent", (RenderFragment)BuildDialogContent);
        // ShowPasswordForm and HidePasswordForm call Show and Hide on this captured reference.
        builder.AddComponentReferenceCapture(59, value => LoginDialog = (FluentDialog)value);
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// Renders the dialog body for the current loginFormState; every state has its own markup, and
    /// LoginError shows ErrorText with an Ok button that closes the dialog.
    /// </summary>
    private void BuildDialogContent(RenderTreeBuilder builder) {
        builder.OpenComponent<FluentDialogHeader>(0);
        builder.AddComponentParameter(1, "Visible", false);
        builder.CloseComponent();

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "z-10 inline-block place-self-center bg-base-100 rounded-lg px-4 pt-5 pb-4 text-left overflow-hidden transition-all ");
        switch (loginFormState) {
            case LoginFormStates.PasswordEntry:
            case LoginFormStates.WrongPassword:
                builder.OpenElement(4, "form");
                builder.AddAttribute(5, "id", "loginform");
                builder.AddAttribute(6, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, LoginHandler));
                builder.OpenElement(7, "div");
                builder.AddMarkupContent(8, "<label class=\"block text-sm font-medium text-gray-700\">Kennwort</label>");
                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "mt-1");
                builder.OpenElement(11, "input");
                builder.AddAttribute(12, "asp-for", "Password");
                builder.AddAttribute(13, "id", "Password");
                builder.AddAttribute(14, "type", "password");
                builder.AddAttribute(15, "autocomplete", "off");
                builder.AddAttribute(16, "class", "appearance-none block w-full px-3 py-2 border border-base-300 rounded-md shadow-xs placeholder-gray-400 focus:outline-hidden focus:ring-indigo-500 focus:border-indigo-500");
                builder.AddAttribute(17, "value", BindConverter.FormatValue(Password));
                // onchange fires when the field loses focus or the form is submitted, which copies
                // the typed text into Password before LoginHandler reads it.
                builder.AddAttribute(18, "onchange", EventCallback.Factory.CreateBinder(this, value => Password = value, Password));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                if (loginFormState == LoginFormStates.WrongPassword) {
                    builder.AddMarkupContent(19, "<label class=\"block text-sm font-medium text-red-500\">Passwort falsch!</label>");
                }
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", "mt-5");
                builder.OpenElement(22, "button");
                // The button logs in through its own click handler. type="button" keeps the click from
                // also submitting the form; Enter in the only field still submits it through onsubmit.
                builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoginHandler));
                builder.AddAttribute(24, "id", "submitPassword");
                builder.AddAttribute(25, "type", "button");
                builder.AddAttribute(26, "class", "w-full btn btn-primary");
                builder.AddContent(27, "Login");
                builder.CloseElement();
                builder.CloseElement();

                // type="button" keeps the cancel button from posting this form; it only runs
                // HidePasswordForm.
                builder.OpenElement(28, "form");
                builder.AddAttribute(29, "asp-antiforgery", "true");
                builder.AddAttribute(30, "method", "post");
                builder.OpenElement(31, "button");
                builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HidePasswordForm));
                builder.AddAttribute(33, "id", "cancelPassword");
                builder.AddAttribute(34, "type", "button");
                builder.AddAttribute(35, "class", "my-2 w-full btn btn-sm btn-secondary");
                builder.AddContent(36, "Abbruch");
                builder.CloseElement();
                builder.CloseElement();
                break;
            case LoginFormStates.CheckPassowrd:
                builder.OpenElement(37, "div");
                builder.AddAttribute(38, "class", "grid grid-cols-1 place-items-center gap-4");
                builder.OpenComponent<FluentProgressRing>(39);
                builder.CloseComponent();
                builder.AddMarkupContent(40, "<label>Anmelden ...</label>");
                builder.CloseElement();
                break;
            case LoginFormStates.TokenLogin:
                builder.OpenElement(41, "div");
                builder.AddAttribute(42, "class", "grid grid-cols-1 place-items-center gap-4");
                builder.OpenComponent<FluentProgressRing>(43);
                builder.CloseComponent();
                builder.AddMarkupContent(44, "<label>Anmelden mit Token ...</label>");
                builder.CloseElement();
                break;
            case LoginFormStates.LoginError:
                builder.OpenElement(45, "div");
                builder.AddAttribute(46, "class", "grid grid-cols-1 place-items-center gap-4");
                builder.OpenElement(47, "label");
                builder.AddContent(48, ErrorText);
                builder.CloseElement();
                builder.OpenElement(49, "button");
                // Ok only hides the dialog; the next ShowPasswordForm resets the state to
                // PasswordEntry.
                builder.AddAttribute(50, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HidePasswordForm));
                builder.AddAttribute(51, "class", "w-full btn btn-primary");
                builder.AddContent(52, "Ok");
                builder.CloseElement();
                builder.CloseElement();
                break;
        }
        builder.CloseElement();
    }


}
