/*
 * Handles token requests for three grant types and signs in the resulting principal through the
 * OpenIddict server scheme so that tokens are issued. Client credentials requests get a new
 * principal whose subject is the client id, along with scopes and the resources tied to them.
 * Authorization code and refresh token requests reuse the principal recovered by authenticating
 * the request. Any other grant type, or a missing principal, throws.
 */
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Mvc;
using Microsoft.IdentityModel.Tokens;
using OpenIddict.Abstractions;
using OpenIddict.Server.AspNetCore;
using System;
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading.Tasks;

namespace Ixletor.Identity.Controllers.Connect
{
    [ApiController]
    [Route("~/connect/token")]
    [IgnoreAntiforgeryToken]
    public class TokenController : Controller
    {
        private IOpenIddictScopeManager _scopeManager;


        public TokenController(IOpenIddictScopeManager scopeManager)
        {
            _scopeManager = scopeManager;
        }

        [HttpPost]
        public async Task<IActionResult> OnPost()
        {
            var request = HttpContext.GetOpenIddictServerRequest()
                ?? throw new InvalidOperationException("The OpenID Connect request cannot be retrieved.");

            ClaimsPrincipal? principal;
            if (request.IsClientCredentialsGrantType())
            {
                var identity = new ClaimsIdentity(authenticationType: TokenValidationParameters.DefaultAuthenticationType);

                // A request without a client id throws here, which also keeps the later StartsWith
                // call from seeing null.
                identity.AddClaim("sub", request.ClientId ?? throw new InvalidOperationException());

                principal = new ClaimsPrincipal(identity);

                var scopes = request.GetScopes().ToList();
                // Only when no scope was requested, a client whose id starts with c_voize gets one
                // derived scope: c_voize1 loses its first character and gains an s, giving
                // s_voize1.
                if (!scopes.Any() && request.ClientId.StartsWith("c_voize"))
                    scopes.Add("s" + request.ClientId[1..]);
                principal.SetScopes(scopes);
                // Resources are listed from the scope manager for the scopes just set on the
                // principal.
                var resources = await _scopeManager.ListResourcesAsync(principal.GetScopes()).ToListAsync();
                principal.SetResources(resources);
            }
            else if (request.IsAuthorizationCodeGrantType())
            {
                var ticket = await HttpContext.AuthenticateAsync(OpenIddictServerAspNetCoreDefaults
                    .AuthenticationScheme);

                principal = ticket.Principal;
            }
            else if (request.IsRefreshTokenGrantType())
            {
                var ticket = await HttpContext.AuthenticateAsync(OpenIddictServerAspNetCoreDefaults
                    .AuthenticationScheme);
                principal = ticket.Principal;

            }
            else
            {
                throw new InvalidOperationException("The specified grant type is not supported.");
            }

            if (principal == null)
            {
                throw new InvalidOperationException("No Principal");
            }

            return SignIn(principal, OpenIddictServerAspNetCoreDefaults.AuthenticationScheme);
        }
    }
}
