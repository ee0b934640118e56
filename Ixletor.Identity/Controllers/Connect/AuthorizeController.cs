using Fido2NetLib;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Primitives;
using OpenIddict.Abstractions;
using OpenIddict.Server.AspNetCore;
using System.Security.Claims;
using System.Security.Cryptography;
using static OpenIddict.Abstractions.OpenIddictConstants;

namespace Ixletor.Identity.Controllers.Connect
{
    [ApiController]
    [Route("~/connect/Authorize")]
    public class AuthorizeController : Controller
    {
        private readonly IOpenIddictScopeManager scopeManager;
        private readonly Func<TdTokenIdentityProvider> _TdTokenIdentityProviderFactory;
        private readonly Ixletor.Identity.Services.ConnectionStringProvider connectionStringProvider;

        private readonly Telbezo.Identity.Legacy.IIdentityRepository repository;

        public AuthorizeController(IOpenIddictScopeManager scopeManager, Func<TdTokenIdentityProvider> TdTokenIdentityProviderFactory,
           Services.ConnectionStringProvider connectionStringProvider,
            Telbezo.Identity.Legacy.IIdentityRepository repository)
        {
            this.scopeManager = scopeManager;
            this._TdTokenIdentityProviderFactory = TdTokenIdentityProviderFactory;
            this.connectionStringProvider = connectionStringProvider;
            this.repository = repository;
        }

        [HttpGet]
        public async Task<IActionResult> OnGetAsync()
        {
            // Resolve the OpenIddict server request from the HTTP context.
            var request = HttpContext.GetOpenIddictServerRequest() ??
                throw new InvalidOperationException("The OpenID Connect request cannot be retrieved.");

            // Try to get the interactive user.
            var result = await HttpContext.AuthenticateAsync();

            // If the user is not authenticated or has requested a reauthentication, trigger challenge.
            if (result is not { Succeeded: true } ||
                (request.HasPromptValue(PromptValues.Login) ||
                 (request.MaxAge == 0 ||
                  (request.MaxAge != null &&
                   result.Properties?.IssuedUtc is var issuedUtc &&
                   issuedUtc != null &&
                   TimeProvider.System.GetUtcNow() - issuedUtc.Value > TimeSpan.FromSeconds(Math.Max(request.MaxAge.Value, 10)))))) // Avoid challenging too often.
            {
                // If the client application requested an interactive login flow and that the "failure" can be forwarded
                // to the client, return a login_required error so the client application knows what to do.
                // Otherwise, trigger a challenge depending on the client application.
                if (request.HasPromptValue(PromptValues.None) || request.HasParameter("cancel"))
                {
                    return Forbid(new AuthenticationProperties(new Dictionary<string, string>
                    {
                        [OpenIddictServerAspNetCoreConstants.Properties.Error] = Errors.LoginRequired,
                        [OpenIddictServerAspNetCoreConstants.Properties.ErrorDescription] = "The user is not logged in."
                    }), OpenIddictServerAspNetCoreDefaults.AuthenticationScheme);
                }

                return request.ClientId switch
                {
                    "tdtoken_v" => await this.SignInWithTdToken(request),
                    "telbezo_v" or "transdok_v" => await this.ChallengeBravizo(request),
                    "c_brabevio_id" => await this.ChallengeBravizo(request),
                    "c_brabevio_swagger" => await this.ChallengeBravizo(request),
                    "pridato" => await this.ChallengeBravizo(request),
                    "td13c" => this.ChallengeTd13(request),
                    _ => BadRequest($"Invalid ClientId {request.ClientId}")
                };
            }

            // A token sign-in takes the user of its token, whoever is signed in here.
            if (request.ClientId == "tdtoken_v")
            {
                return await this.SignInWithTdToken(request);
            }

            // Only users with a subject and without a pending password change are signed in.
            if (!result.Principal.Claims.Any(x => x.Type == Claims.Subject))
            {
                return BadRequest();
            }
            if (result.Principal.Claims.Any(x => x.Type == "chpass"))
            {
                return BadRequest();
            }

            ClaimsIdentity identity = request.ClientId switch
            {
                "telbezo_v" or "transdok_v" => await this.CreateTd45Identity(request, result.Principal.Claims),
                "c_brabevio_id" => await this.CreateTd45Identity(request, result.Principal.Claims),
                "c_brabevio_swagger" => await this.CreateTd45Identity(request, result.Principal.Claims),
                "pridato" => await this.CreateTd45Identity(request, result.Principal.Claims),
                "td13c" => await this.CreateTd13Identity(request, result.Principal.Claims),
                _ => throw new NotImplementedException($"Invalid ClientId {request.ClientId}")
            };
            if (identity == null)
            {
                return BadRequest();
            }

            return SignIn(new ClaimsPrincipal(identity), OpenIddictServerAspNetCoreDefaults.AuthenticationScheme);
        }

        private IActionResult ChallengeTd13(OpenIddictRequest request)
        {
            var properties = new AuthenticationProperties();

            var uri = Request.PathBase + Request.Path;
            IEnumerable<KeyValuePair<string, StringValues>> parameters = Request.HasFormContentType ? [.. Request.Form] : [.. Request.Query];
            properties.RedirectUri = uri + QueryString.Create(parameters);

            properties.SetParameter("client_id", request.ClientId);
            return Challenge(properties, [CookieAuthenticationDefaults.AuthenticationScheme]);
        }

        private async Task<IActionResult> ChallengeBravizo(OpenIddictRequest request)
        {
            var properties = new AuthenticationProperties();

            var uri = Request.PathBase + Request.Path;
            IEnumerable<KeyValuePair<string, StringValues>> parameters = Request.HasFormContentType ? [.. Request.Form] : [.. Request.Query];
            properties.RedirectUri = uri + QueryString.Create(parameters);

            properties.SetParameter("client_id", request.ClientId);

            foreach (string[] val in request.GetAcrValues().Select(x => x.Split(':')))
            {
                if (val.Length == 2)
                    properties.SetParameter(val[0].ToLower(), val[1]);
            }

            //find out which db do we open if there is a db-specific ressource 
            var res = await scopeManager.ListResourcesAsync(request.GetScopes()).ToListAsync();
            foreach (var item in res)
            {
                var connectionString = connectionStringProvider.ForResource(item);
                if (!string.IsNullOrEmpty(connectionString))
                {
                    SqlConnectionStringBuilder connectionStringBuilder = new(connectionString);
                    properties.SetParameter("db", connectionStringBuilder.InitialCatalog);
                    properties.SetParameter("server", connectionStringBuilder.DataSource);
                    break;
                }
            }

            return Challenge(properties, [CookieAuthenticationDefaults.AuthenticationScheme]);
        }

        private async Task<IActionResult> SignInWithTdToken(OpenIddictRequest request)
        {
            var acrValues = request.GetAcrValues().Select(x => x.Split(':')).Where(x => x.Length == 2).DistinctBy(x => x[0].ToLower()).ToDictionary(x => x[0].ToLower(), x => x[1]);
            TdTokenIdentityProvider provider = _TdTokenIdentityProviderFactory.Invoke();
            var claims = await provider.GetClaims(GetAcrValue("token"), GetAcrValue("db"), GetAcrValue("server"));

            var identity = await CreateTd45Identity(request, claims);
            if (identity == null)
            {
                return BadRequest();
            }

            return SignIn(new ClaimsPrincipal(identity), OpenIddictServerAspNetCoreDefaults.AuthenticationScheme);

            string GetAcrValue(string key)
            {
                if (acrValues.TryGetValue(key, out var value))
                    return value;
                return string.Empty;
            }

        }

        /// <summary>
        /// Creates a claims identity from the given claims, extended by the endpoint, feature and squirrelurl claims of the tenant
        /// </summary>
        async Task<ClaimsIdentity> CreateTd13Identity(OpenIddictRequest request, IEnumerable<Claim> claims)
        {
            var data = await repository.GetTenantClaims(claims.Where(x => x.Type == "ltenant").Select(x => x.Value).FirstOrDefault(), new[] { "endpoint", "feature", "squirrelurl" });
            var identity = new ClaimsIdentity(
                    claims.Union(data.Select(x => new Claim(x.Type, x.Value))),
                    OpenIddictServerAspNetCoreDefaults.AuthenticationScheme,
                    Claims.Name,
                    Claims.Role);

            // Set the list of scopes granted to the client application.
            var scopes = request.GetScopes();
            identity.SetScopes(scopes);
            // Set the list of resources the access token is allowed to access.
            //this is added to the token and then validated on requests
            var res = await scopeManager.ListResourcesAsync(identity.GetScopes()).ToListAsync();
            identity.SetResources(res);

            // Automatically add all authenticated claims to the identity token
            identity.SetDestinations(claim => new[] { Destinations.IdentityToken, Destinations.AccessToken });

            return identity;
        }

        /// <summary>
        /// Creates a claims identity from the given claims and request.
        /// If several db resources are granted, only the one matching the db of the subject is kept.
        /// </summary>
        async Task<ClaimsIdentity> CreateTd45Identity(OpenIddictRequest request, IEnumerable<Claim> claims)
        {
            var identity = new ClaimsIdentity(claims,
                OpenIddictServerAspNetCoreDefaults.AuthenticationScheme,
                Claims.Name,
                Claims.Role);

            // Set the list of scopes granted to the client application.
            var scopes = request.GetScopes();
            identity.SetScopes(scopes);
            // Set the list of resources the access token is allowed to access.
            //this is added to the token and then validated on requests
            var availableScopes = identity.GetScopes();
            //the ressource scope returns a lot of strings, because is is a string array is specified in openiddict_resources
            var res = await scopeManager.ListResourcesAsync(availableScopes).ToListAsync();
            //ca not give more than 1 resource at once
            string[] dbResources = [.. res.Where(x => x.StartsWith("r_db"))];
            if (dbResources.Length > 1)
            {
                var subject = ClaimsHelper.SplitSubject(claims);
                foreach (var item in dbResources)
                {
                    if (!item.EndsWith(subject.Db, StringComparison.OrdinalIgnoreCase))
                        res.Remove(item);
                }
            }
            identity.SetResources(res);

            // Set destinations of claims
            identity.SetDestinations(claim =>
            {
                switch (claim.Type)
                {
                    case Claims.AuthenticationContextReference:
                    case "sid":
                    case Claims.AuthenticationTime:
                        return [Destinations.IdentityToken, Destinations.AccessToken];
                    case Claims.Subject:
                    case "id":
                    case "pvalue":
                    case Claims.Name:
                    case "updated_at":
                        if (identity.HasScope(Scopes.Profile) &&
                            request.HasResponseType(ResponseTypes.Code) is false &&
                            request.HasResponseType(ResponseTypes.Token) is false)
                        {
                            return [Destinations.AccessToken, Destinations.IdentityToken];
                        }
                        break;
                    case "ltenant":
                    case "tenantid":
                    case "branchid":
                        return [Destinations.AccessToken, Destinations.IdentityToken];
                }
                return [];
            });

            return identity;
        }
    }
}
