/*
 * Serves GET api13/tenants, returning the sorted, distinct names of tenants linked to a user
 * through UserTenants, matched by lowercased user name.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Telbezo.Identity.Model;

namespace Ixletor.Identity.Td13
{
    [Route("api13/[controller]")]
    [ApiController]
    public class TenantsController : ControllerBase
    {
        private readonly TdIdentityDbContext identityDbContext;

        public TenantsController(TdIdentityDbContext identityDbContext)
        {
            this.identityDbContext = identityDbContext;
        }

        [HttpGet]
        public async Task<string[]> Get(string? username)
        {
            // A missing or empty username gets an empty array without a query.
            if (string.IsNullOrEmpty(username))
            {
                return [];
            }


            // Lowercased with the current culture to compare against the stored UserName_Lower.
            username = username.ToLower();

            // Distinct keeps one entry when several links lead to tenants with the same name;
            // sorting happens in the query.
            string[] result = await identityDbContext.UserTenants.Where(x => x.User.UserName_Lower == username)
                                                                 .Select(x => x.Tenant.Name)
                                                                 .Distinct()
                                                                 .OrderBy(x => x)
                                                                 .ToArrayAsync();

            return result;
        }
    }
}
