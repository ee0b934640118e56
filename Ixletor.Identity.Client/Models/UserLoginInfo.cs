/*
 * Describes a user's login: IsLoggedIn, the DefaultPasswordChange flag and a display Name, empty
 * by default.
 */
namespace Ixletor.Identity.Client.Models;

public class UserLoginInfo
{
    public bool IsLoggedIn { get; set; }
    public bool DefaultPasswordChange { get; set; }
    public string Name { get; set; } = string.Empty;
}
