/*
 * Serves the userinfo endpoint for callers authenticated by the OpenIddict server scheme and
 * returns their claims as one JSON object. The client_id claim picks the path. For td13c the
 * object stays empty. Otherwise the subject is split into a user id, server and database, and the
 * user store supplies the claims.
 */
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using OpenIddict.Server.AspNetCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Threading.Tasks;
using Ixletor.Identity.Services;

namespace Ixletor.Identity.Controllers.Connect
{
    [ApiController]
    [Authorize(AuthenticationSchemes = OpenIddictServerAspNetCoreDefaults.AuthenticationScheme)]
    public class UserInfoController : Controller
    {
        private UserStore _userStore;

        public UserInfoController(UserStore userStore)
        {
            _userStore = userStore;
        }

        [HttpGet("~/connect/userinfo"), HttpPost("~/connect/userinfo"), Produces("application/json")]
        public async Task<IActionResult> OnGet()
        {
            ClaimsPrincipal? principal = (await HttpContext.AuthenticateAsync(OpenIddictServerAspNetCoreDefaults.AuthenticationScheme)).Principal;

            if (principal == null) return BadRequest();

            var clientId = principal.Claims
                .Where(x => x.Type == "client_id")
                .Select(x => x.Value)
                .FirstOrDefault();

            IEnumerable<Claim> claims = Array.Empty<Claim>();
            // A token with no client_id claim gives null here, which is not td13c, so its claims
            // are loaded.
            if (clientId != "td13c")
            {
                (int uid, string server, string? db) = ClaimsHelper.SplitSubject(principal);
                claims = await _userStore.GetClaims(uid, server, db);
            }

            // Claims that share a type collapse to their first value, so two role claims yield a
            // single role entry.
            return Ok(claims.GroupBy(x => x.Type).ToDictionary(x => x.Key, x => x.First().Value));


        }
    }
}
