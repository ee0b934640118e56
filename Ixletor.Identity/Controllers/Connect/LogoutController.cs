/*
 * Ends a session for GET or POST: the local cookie is signed out first, then the OpenIddict server
 * sign-out runs with a local redirect target.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Mvc;
using OpenIddict.Server.AspNetCore;

namespace Ixletor.Identity.Controllers.Connect
{
    [ApiController]
    [Route("~/connect/logout")]
    public class LogoutController : Controller
    {
        [HttpPost]
        public Task<IActionResult> OnPost()
        {
            return Logout();
        }

        [HttpGet]
        public Task<IActionResult> OnGet()
        {
            return Logout();
        }

        /// <summary>
        /// The redirect target prefers post_logout_redirect_uri, then redirect_uri, then empty; a
        /// missing id_token_hint becomes empty.
        /// </summary>
        private async Task<IActionResult> Logout()
        {
            //get from web login
            string redirectUri = Request.Query.TryGetValue("post_logout_redirect_uri", out var postLogoutRedirectUri) ? postLogoutRedirectUri.ToString() : Request.Query.TryGetValue("redirect_uri", out var redirectUriValue) ? redirectUriValue.ToString() : string.Empty;
            //get from connect request
            string id_token_hint = Request.Query.TryGetValue("id_token_hint", out var hint) ? hint.ToString() : String.Empty;

            // The cookie sign-out comes first so the user is no longer signed in here when the
            // server sign-out result runs.
            await HttpContext.SignOutAsync(CookieAuthenticationDefaults.AuthenticationScheme);

            // The hint travels to the OpenIddict sign-out in the ".identity_token_hint" property.
            var properties = new AuthenticationProperties(
                    new Dictionary<string, string?>
                    {
                    {
                        ".identity_token_hint", id_token_hint ?? string.Empty
                    }
                    }
                )
            {
                // Only local URLs are followed; an empty or absolute URL redirects to "/".
                RedirectUri = Url.IsLocalUrl(redirectUri) ? redirectUri : "/"
            };

            return SignOut(properties, [OpenIddictServerAspNetCoreDefaults.AuthenticationScheme]);
        }
    }
}
