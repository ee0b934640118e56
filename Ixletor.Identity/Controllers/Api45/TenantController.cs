/*
 * Serves tenant data over HTTP: the configured tenant names, and for one tenant its login entries
 * read through that tenant's connection string.
 */
using Microsoft.AspNetCore.Mvc;
using Ixletor.Db.Services;
using Ixletor.Identity.Client.Models;
using Ixletor.Identity.Services;

namespace Ixletor.Identity.Controllers.Api45
{
  [Route("api45/[controller]")]
  [ApiController]
  public class TenantController : ControllerBase
  {
    private IConfiguration Configuration;
    private ConnectionStringProvider CsProvider;

    public TenantController(IConfiguration configuration, ConnectionStringProvider csProvider)
    {
      this.Configuration = configuration;
      this.CsProvider = csProvider;
    }

    [HttpGet]
    public IEnumerable<string> Get()
    {
      // A missing "Tenants" section yields an empty list, not an error.
      return Configuration.GetSection("Tenants").Get<Tenant[]>()?.Select(x => x.Name) ?? [];
    }

    [HttpGet("{tenant}")]
    public async Task<IEnumerable<Entry>> Get(string tenant)
    {
      var cs = CsProvider.ForTenant(tenant);
      // An unknown tenant or one without a connection string gives an empty result.
      if (string.IsNullOrEmpty(cs))
      {
        return [];
      }

      // Entries are reduced to Id and Name before returning.
      var logins = await new LoginsProvider(cs).GetEntries("*");
      return logins.Select(x => new Entry { Id = x.Id, Name = x.Name });
    }
  }
}
