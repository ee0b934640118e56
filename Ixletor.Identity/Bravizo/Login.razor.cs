/*
 * Renders the tenant and login selection page and handles the final password login posted from it.
 * OnInitialized picks a tenant from the "Tenant" cookie, checks it against the configured tenants
 * and stores it in the session. BuildRenderTree emits the antiforgery token, return URL and client
 * id as hidden inputs that the page's htmx requests include. LoginUser later reads the tenant and
 * a user id from that same session, so both must have been set by earlier requests. On success it
 * signs in with the cookie scheme and answers with an HX-Redirect header, while failed checks
 * redirect to an error page that carries a session message.
 */
using System.Globalization;
using System.Security.Claims;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Configuration;
using Ixletor.Db.Services;
using Ixletor.Identity.Services;

namespace Ixletor.Identity.Bravizo;
 
/// <summary>
/// Served without authentication; client_id and ReturnUrl come from the query string and are only
/// echoed back into hidden inputs.
/// </summary>
[AllowAnonymous]
[Microsoft.AspNetCore.Components.Route("/bravizo/Login")]
public class Login : ComponentBase
{
    [SupplyParameterFromQuery(Name = "client_id")]
    public string ClientId { get; set; } = string.Empty;

    [SupplyParameterFromQuery]
    public string ReturnUrl { get; set; } = string.Empty;

    /// <summary>
    /// Tenant names from configuration; empty when the "Tenants" section is missing, which leaves
    /// the select without options.
    /// </summary>
    public string[] Tenants { get; set; } = Array.Empty<string>();
    private string SelectedTenant { get; set; } = string.Empty;

    [Inject]
    IConfiguration? Configuration { get; set; }

    [Inject]
    IHttpContextAccessor? HttpContextAccessor { get; set; }

    [Inject]
    Microsoft.AspNetCore.Antiforgery.IAntiforgery? antiforgery { get; set; }

    Microsoft.AspNetCore.Antiforgery.AntiforgeryTokenSet? Token { get; set; }
    /// <summary>
    /// Runs once per render, before BuildRenderTree, so the token, tenant list and selection are
    /// ready when the markup is built.
    /// </summary>
    protected override void OnInitialized()
    {
        var http = HttpContextAccessor?.HttpContext;

        // Without an HttpContext nothing below runs, so no token input is rendered and no tenant
        // is stored in the session.
        if (http is null)
            return;

        // GetAndStoreTokens sets the cookie half of the antiforgery pair on the response and
        // returns the request half, which is rendered as a hidden input; both must match on later
        // posts.
        Token = antiforgery?.GetAndStoreTokens(http);

        SelectedTenant = HttpContextAccessor?.HttpContext?.Request.Cookies["Tenant"] ?? string.Empty;

        Tenants = Configuration?.GetSection("Tenants")?
            .Get<List<Tenant>>()?
            .Select(x => x.Name).ToArray() ?? Array.Empty<string>();

        // A cookie tenant that is not configured is discarded, compared case-insensitively: with
        // tenants ["Alpha","Beta"], a cookie "beta" is kept as "beta", while "Gamma" is cleared
        // and then replaced by "Alpha" below.
        if(Tenants.Length > 0 && !string.IsNullOrEmpty(SelectedTenant) 
            && !Tenants.Where(x => SelectedTenant.Equals(x, StringComparison.OrdinalIgnoreCase)).Any()) 
            SelectedTenant = string.Empty;

        if(string.IsNullOrEmpty(SelectedTenant) && Tenants.Length > 0)
            SelectedTenant = Tenants[0];

        // LoginUser reads this key; with no tenants configured an empty string is stored, which
        // LoginUser treats as no tenant given.
        http.Session.SetString("Tenant",SelectedTenant);
    }

    /// <summary>
    /// Each sequence number is fixed to its call site so the renderer can match elements between
    /// renders; new calls need their own unique numbers.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Anmeldung")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n\n");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "hero bg-base-200 min-h-screen");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "hero-content text-center");
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "max-w-md");
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "flex flex-col justify-center items-center h-full");

        // hidden values picked up by the htmx requests
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "style", "display:none");
        // The token input exists only when the antiforgery service produced tokens; without it,
        // posts to endpoints that require the token are rejected.
        if (Token is not null)
        {
            builder.OpenElement(14, "input");
            builder.AddAttribute(15, "name", Token.FormFieldName);
            builder.AddAttribute(16, "type", "text");
            builder.AddAttribute(17, "value", Token.RequestToken);
            builder.AddAttribute(18, "hidden");
            builder.CloseElement();
        }
        builder.OpenElement(19, "input");
        builder.AddAttribute(20, "name", "returnUrl");
        builder.AddAttribute(21, "type", "text");
        builder.AddAttribute(22, "value", ReturnUrl);
        builder.AddAttribute(23, "hidden");
        builder.CloseElement();
        builder.AddMarkupContent(24, "\n                    ");
        builder.OpenElement(25, "input");
        builder.AddAttribute(26, "name", "clientId");
        builder.AddAttribute(27, "type", "text");
        builder.AddAttribute(28, "value", ClientId);
        builder.AddAttribute(29, "hidden");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(30, "\n                ");

        builder.OpenElement(31, "div");
        builder.AddAttribute(32, "class", "bg-primary-content border-3 border-primary rounded-lg p-5");
        // This block stays inert until a "userSelected" event fires on it, then posts the token
        // and the userId field and replaces itself with the response.
        builder.OpenElement(33, "div");
        builder.AddAttribute(34, "id", "enterpassword");
        builder.AddAttribute(35, "hx-post", "bravizo/enterpassword");
        builder.AddAttribute(36, "hx-swap", "outerHTML");
        builder.AddAttribute(37, "hx-target", "#enterpassword");
        // htmx's "previous" selector takes the nearest earlier element with that name, here the
        // hidden token input rendered above.
        builder.AddAttribute(38, "hx-include", "previous [name='__RequestVerificationToken'], [name='userId']");
        builder.AddAttribute(39, "hx-trigger", "userSelected");

        // Any input on the #tenant select posts this form, including the select's value as
        // "Tenant", and the response replaces the contents of #logins.
        builder.OpenElement(40, "form");
        builder.AddAttribute(41, "hx-post", "bravizo/logins");
        builder.AddAttribute(42, "hx-target", "#logins");
        builder.AddAttribute(43, "hx-trigger", "input from:#tenant");
        builder.AddAttribute(44, "hx-swap", "innerHTML");
        builder.AddAttribute(45, "hx-include", "previous [name='__RequestVerificationToken']");
        builder.AddAttribute(46, "hx-indicator", ".htmx-indicator");
        builder.OpenElement(47, "select");
        builder.AddAttribute(48, "id", "tenant");
        builder.AddAttribute(49, "name", "Tenant");
        builder.AddAttribute(50, "class", "select select-borderd mb-5");
        // The option text doubles as the submitted value; the case-insensitive match marks the
        // stored tenant as selected even when its casing differs.
        foreach (var tenant in Tenants)
        {
            if (tenant.Equals(SelectedTenant, StringComparison.OrdinalIgnoreCase))
            {
                builder.OpenElement(51, "option");
                builder.AddAttribute(52, "selected");
                builder.AddContent(53, tenant);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(54, "option");
                builder.AddContent(55, tenant);
                builder.CloseElement();
            }
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(56, "\n\n                        ");

        builder.OpenElement(57, "div");
        builder.AddAttribute(58, "id", "logins");
        // The initial list for the selected tenant is rendered on the server; later tenant changes
        // replace it through the form's htmx post.
        builder.OpenComponent<LoginsComponent>(59);
        builder.AddComponentParameter(60, "Tenant", SelectedTenant);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(61, "\n\n                        ");
        builder.AddMarkupContent(62, "<span class=\"htmx-indicator\">\n                            Die Abfrage wurde gestartet...\n                        </span>\n\n                        ");
        // ShowEnterPassword is expected to come from the page script loaded at the end of this
        // markup.
        builder.AddMarkupContent(63, "<button id=\"btnLogin\" hx-on:click=\"ShowEnterPassword()\" class=\"btn btn-primary m-5\">Login</button>");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(64, "\n\n\n<div class=\"h-screen\"></div>\n\n\n");

        builder.OpenElement(65, "script");
        builder.AddAttribute(66, "defer");
        builder.AddAttribute(67, "src", Assets["js/htmx.min.js"]);
        builder.CloseElement();
        builder.AddMarkupContent(68, "\n");
        builder.OpenElement(69, "script");
        builder.AddAttribute(70, "defer");
        builder.AddAttribute(71, "src", Assets["js/htmx-blazor.js"]);
        builder.CloseElement();
        builder.AddMarkupContent(72, "\n\n<script src=\"bravizo/Login.razor.js\"></script>");
    }
}

/// <summary>
/// Completes the password login started on the Login page, relying on session values set by earlier
/// requests.
/// </summary>
public class LoginController(UserStore userStore): ControllerBase
{
    /// <summary>
    /// Requires the antiforgery token rendered by the Login page; the password arrives in the form
    /// field "a".
    /// </summary>
    [HttpPost("/bravizo/loginuser")]
    [Microsoft.AspNetCore.Antiforgery.RequireAntiforgeryToken()]
    public async Task<IActionResult> LoginUser(string a, string clientId,string returnUrl)
    {
        // An empty or missing session tenant stops the login before any credential check.
        string? tenant = HttpContext.Session.GetString("Tenant");
        if(string.IsNullOrEmpty(tenant))
            return Error("Es wurde kein Mandant angegeben!", clientId, returnUrl);

        // The user id must have been stored in the session as a parseable integer; any other value
        // counts as no user chosen.
        if (!int.TryParse(HttpContext.Session.GetString("UserId"), out var userId))
            return Error("Es wurde kein Benutzer gewählt!", clientId, returnUrl);

        // The session is cleared before validation, so each attempt consumes the stored tenant and
        // user, and a retry needs them set again.
        HttpContext.Session.Clear();

        // A missing password is validated as the empty string instead of passing null.
        var result = await userStore.ValidateCredentials(userId, a ?? string.Empty, tenant);
        switch (result)
        {
            // Sign-in can still fail when the user has no claims; that case goes to the error
            // page.
            case UserStore.CredentialValidateResult.Success:
                var res = await SignInUser(userId, tenant);
                if (!res )
                    return Error("failed SigninUser", clientId, returnUrl);

                // The HX-Redirect header makes htmx navigate the browser; a 200 response is needed
                // for htmx to act on it.
                Response.Headers.Append("HX-Redirect", LocalReturnUrl(returnUrl));
                return Ok();

            // These three outcomes share one message, so the response does not tell an unknown
            // user apart from a wrong password.
            case UserStore.CredentialValidateResult.Failed:
            case UserStore.CredentialValidateResult.WrongPassword:
            case UserStore.CredentialValidateResult.UserNotFound:
                    return Error("Anmeldung fehlgeschlagen. (Benutzername oder Kennwort falsch)", clientId, returnUrl);

            default:
                    Response.Headers.Append("HX-Redirect", LocalReturnUrl(returnUrl));
                    return Ok();
        }
    }

    /// <summary>
    /// Only local URLs such as "/connect/authorize?x=1" pass; anything else, including absolute
    /// URLs to other hosts, falls back to the application root.
    /// </summary>
    private string LocalReturnUrl(string returnUrl)
    {
        return Url.IsLocalUrl(returnUrl) ? returnUrl : Url.Content("~/");
    }

    /// <summary>
    /// Clears the session, stores the message for the error page, and redirects there through
    /// HX-Redirect, keeping client_id and returnUrl so the login can be restarted.
    /// </summary>
    OkResult Error(string message, string clientId, string returnUrl)
    {
        HttpContext.Session.Clear();
        HttpContext.Session.SetString("message", message);

        string retUrl = UriHelper.BuildAbsolute(Request.Scheme, Request.Host, Request.PathBase, Request.Path)
            .Replace("/bravizo/loginuser", "/error");

        // Each parameter is appended only when non-empty, e.g.
        // "…/error?client_id=app&returnUrl=%2Fhome", with values URL-encoded.
        if(!string.IsNullOrEmpty(clientId))
            retUrl = QueryHelpers.AddQueryString(retUrl,"client_id",clientId);
        if(!string.IsNullOrEmpty(returnUrl))
            retUrl = QueryHelpers.AddQueryString(retUrl,nameof(returnUrl),returnUrl);

        Response.Headers.Append("HX-Redirect", retUrl);
        return Ok();
    }

    /// <summary>
    /// Returns false without setting a cookie when the store yields no claims; otherwise signs in
    /// with the "Cookies" scheme.
    /// </summary>
    async Task<bool> SignInUser(int userId, string tenant, bool changePassword = false)
    {

        var claims = await userStore.GetIdentityClaims(userId,tenant);
        if(claims is not null && claims.Length > 0)
        {
            if(changePassword)
            {
                // The array is copied one slot larger so "chpass" sits last, e.g. 3 claims become
                // 4.
                var newClaims = new Claim[1 + claims.Length];
                claims.CopyTo(newClaims,0);
                newClaims[newClaims.Length - 1] = new Claim("chpass", "true");
                claims = newClaims;
            }

            // "name" and "role" are set as the claim types for Identity.Name and role checks, so
            // the store's claims must use those types.
            var identity = new ClaimsIdentity("Cookies", "name", "role");
            identity.AddClaims(claims);
            // Sign-in time as Unix seconds in invariant culture, so the value stays digits only
            // whatever the server culture.
            var auth_time = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture);
            identity.AddClaim(new Claim("auth_time", auth_time, ClaimValueTypes.Integer64));

            await HttpContext.SignInAsync("Cookies", new ClaimsPrincipal(identity));
            return true;
        }

        return false;
    }
}
