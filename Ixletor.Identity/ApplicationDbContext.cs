using Microsoft.EntityFrameworkCore;

namespace Ixletor.Identity;

// Added to include the OpenIddict entities.
public class ApplicationDbContext(DbContextOptions<ApplicationDbContext> options) : DbContext(options)
{
}
