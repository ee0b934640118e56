/*
 * Sends the login endpoint on to a client-specific login page, keeping the original query so that
 * page can finish the authorization request.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Mvc;

namespace Ixletor.Identity.Controllers.Connect
{
    [ApiController]
    [Route("~/connect/login")]
    public class LoginController : Controller
    {

        private readonly ILogger logger;
        public LoginController(ILogger<LoginController> logger)
        {
            this.logger = logger;
        }

        [HttpGet]
        public IActionResult OnGet()
        {
            return Login();
        }
        RedirectResult Login()
        {
            var request = Request;

            // Only the first client_id value is used; with none, cid is empty and falls through to
            // the default branch.
            var cid = request.Query.TryGetValue("client_id", out var client_id) ? client_id.First() : String.Empty;

            // The match ignores case, so "TD13C" goes to the td13 page and any other or missing
            // client goes to bravizo.
            var uri = cid?.ToLower() switch
            {
                "td13c" => "~/td13/login",
                _ => "~/bravizo/login"
            };

            logger.LogDebug("Login client '{clientId}', redirecting to {url}", cid, uri);

            // QueryString.Value keeps its leading "?", so the whole query is appended unchanged.
            return Redirect(uri + request.QueryString.Value);
        }
    }
}
