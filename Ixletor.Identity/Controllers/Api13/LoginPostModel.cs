/*
 * Carries a posted login's username, tenant and password, each starting as an empty string rather
 * than null.
 */
namespace Ixletor.Identity.Controllers.Api13
{
  public class LoginPostModel
  {
    public string Username { get; set; } = string.Empty;
    public string Tenant { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
  }
}
