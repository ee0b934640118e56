/*
 * Carries the old and new password for a password-change request.
 */
namespace Ixletor.Identity.Client.Models;

public class ChangePasswordPostModel
{
    public string? OldPassword { get; set; }
    public string? NewPassword { get; set; }
}
