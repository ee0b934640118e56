using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Ixletor.MainApp.Controllers;

[Authorize]
public class UserController : Controller
{
	[HttpGet("api/User/name")]
	public IActionResult GetName()
	{
		return Content(User.Identity?.Name ?? string.Empty);
	}

	/// <summary>
	/// The logout form of the bar, or a framed page that lands on not-logged-in (GET from Home): signs out of the
	/// cookie and of the identity server, then back to the start.
	/// </summary>
	[HttpGet("logout")]
	[HttpPost("logout")]
	public IActionResult Logout()
	{
		return SignOut(new AuthenticationProperties { RedirectUri = Url.Content("~/") },
			CookieAuthenticationDefaults.AuthenticationScheme, Constants.AuthenticationScheme);
	}
}
