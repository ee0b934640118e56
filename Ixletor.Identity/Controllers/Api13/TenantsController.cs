/*
 * Serves GET requests at api13/tenants, where the route's controller token is the class name
 * without its Controller suffix, answering with a list of strings that ASP.NET Core writes out as
 * the response body.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using System.Net.NetworkInformation;
using Ixletor.Identity.Services;

// For more information on enabling Web API for empty projects, visit https://go.microsoft.com/fwlink/?LinkID=397860

namespace Ixletor.Identity.Controllers.Api13
{
  [Route("api13/[controller]")]
  [ApiController]
  public class TenantsController : Microsoft.AspNetCore.Mvc.ControllerBase
  {
    public TenantsController(Microsoft.Extensions.Configuration.IConfiguration configuration, Services.ConnectionStringProvider csProvider)
    {

    }

    /// <summary>
    /// The username comes from the query string, since ApiController binds simple-type parameters
    /// there by default.
    /// </summary>
    [HttpGet]
    public IEnumerable<string> Get(string username)
    {
      return new List<string>() { "test1", "test2", "test3" };
    }

  }
}
