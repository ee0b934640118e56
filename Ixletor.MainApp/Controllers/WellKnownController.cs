using Microsoft.AspNetCore.Mvc;

namespace Ixletor.MainApp.Controllers;

/// <summary>
/// The addresses of the navigation item lists (setting FrontendEndpoints) that the client reads.
/// </summary>
[ApiController]
public class WellKnownController : Controller
{
	[HttpGet(".well-known/frontend-endpoints")]
	public IActionResult GetFrontendEndpoints([FromServices] IConfiguration configuration)
	{
		return Json(configuration.GetSection("FrontendEndpoints").Get<string[]>() ?? []);
	}
}
