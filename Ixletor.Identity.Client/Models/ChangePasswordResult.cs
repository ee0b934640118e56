/*
 * Outcome of a password change: a success flag and optional error text.
 */
namespace Ixletor.Identity.Client.Models;

public class ChangePasswordResult
{
    public bool Succeeded { get; set; }
    public string? ErrorText { get; set; }
}
