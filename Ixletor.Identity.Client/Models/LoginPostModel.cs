/*
 * Body of the password login post: user Id, password, return URL and tenant.
 */
namespace Ixletor.Identity.Client.Models;

public class LoginPostModel
{
    public int UserId { get; set; }
    public string? Password { get; set; }
    public string? ReturnUrl { get; set; }
    public string Tenant { get; set; } = string.Empty;
}
