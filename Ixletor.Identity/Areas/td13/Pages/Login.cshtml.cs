/*
 * Handles the login form post on a Razor page by waiting briefly and then redirecting the browser
 * back to the current page address.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Ixletor.Identity.Services;

namespace Ixletor.Identity.Areas.td13.Pages
{
	public class LoginModel : PageModel
	{
		public async Task<IActionResult> OnPostLogin(string username, string password, string destination)
		{
			await Task.Delay(10);

			var request = HttpContext.Request;
			var returnUrl = new Uri(request.GetDisplayUrl());
			return Redirect(returnUrl.GetLeftPart(UriPartial.Path));
		}
	}
}
