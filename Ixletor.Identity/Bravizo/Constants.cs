/*
 * Key names for storing the tenant and user id in session and cookies.
 */
namespace Ixletor.Identity.Bravizo;

public class Constants
{
    public const string SessionTenant = "Tenant";
    public const string CookieTenant = "Tenant";
    public const string SessionUserId = "UserId";
}
