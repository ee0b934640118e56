/*
 * Handles two antiforgery-checked form posts that each return a Razor component for a partial page
 * update: one stores the chosen tenant in both a cookie and the session, and the other stores a
 * user id in the session only.
 */
namespace Ixletor.Identity.Bravizo;

using Microsoft.AspNetCore.Antiforgery;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc;

public class HtmxPartialsController : ControllerBase
{
    [HttpPost("/bravizo/logins")]
    [RequireAntiforgeryToken]
    public RazorComponentResult<LoginsComponent> Logins([FromForm]string tenant)
    {
        HttpContext.Response.Cookies.Append(Constants.CookieTenant, tenant);
        HttpContext.Session.SetString(Constants.SessionTenant, tenant);
        // The anonymous object's Tenant property supplies the component's Tenant parameter.
        return new RazorComponentResult<LoginsComponent>(new { Tenant = tenant });
    }


    /// <summary>
    /// User had no password set up
    /// </summary>
    /// <returns></returns>
    [HttpPost("/bravizo/enterpassword")]
    [RequireAntiforgeryToken]
    public RazorComponentResult<EnterPasswordComponent> EnterPassword([FromForm] string userId)
    {
        HttpContext.Session.SetString(Constants.SessionUserId, userId);
        return new RazorComponentResult<EnterPasswordComponent>();
    }
}
