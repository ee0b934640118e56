using System.Security.Claims;

namespace Ixletor.Identity;

public static class ClaimsPrincipalExtensions
{
    /// <summary>A copy of the principal without the claims of the given type.</summary>
    public static ClaimsPrincipal RemoveClaims(this ClaimsPrincipal principal, string type)
        => new(new ClaimsIdentity(principal.Claims.Where(x => x.Type != type)));
}
