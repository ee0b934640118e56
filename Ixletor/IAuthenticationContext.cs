using System.Security.Claims;

namespace Ixletor;

/// <summary>
/// Pluggable authentication source, owned by the caller.
/// </summary>
public interface IAuthenticationContext
{
    /// <summary>
    /// Resolve the current caller's <see cref="ClaimsPrincipal"/>, or null
    /// if no identity has been established yet.
    /// </summary>
    Task<ClaimsPrincipal?> GetPrincipal();
}
