/*
 * Server answer to a login step: outcome flags, FIDO2 assertion options when a key step follows,
 * and an error message.
 */
using Fido2NetLib;

namespace Ixletor.Identity.Client.Models;

public class LoginResult
{
    public bool Success { get; set; }
    public bool WrongPassword { get; set; }
    public bool NewPassword { get; set; }
    public bool Fido2Login { get; set; }
    public AssertionOptions? Fido2AssertionOptions { get; set; }
    public string? ErrorMessage { get; set; }
}
