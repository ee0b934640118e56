using System.Text.Json.Serialization;

namespace Telbezo.Identity.Login;

public class LoginData
{
    public string Username { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
    public string Tenant { get; set; } = string.Empty;
}

public abstract record LoginResult;

public record SucceededLoginResult : LoginResult;

public record FailedLoginResult(string Message) : LoginResult;

/// <summary>
/// The password was right, the user must still show a second factor. Kept in the session as JSON
/// between /td13/login and /td13/sf.
/// </summary>
public record RequiresSecondFactorLoginResult : LoginResult
{
    /// <summary>the user–tenant link (UserTenants.Id) being signed in</summary>
    public int SubjectId { get; init; }
    /// <summary>credential ids of FIDO2 keys</summary>
    public byte[][] Fido2s { get; init; } = [];
    /// <summary>key handles of U2F keys</summary>
    public byte[][] U2fs { get; init; } = [];
    /// <summary>public ids of YubiKeys</summary>
    public string[] YubiKeys { get; init; } = [];
    /// <summary>ids of TOTP devices</summary>
    public int[] Otps { get; init; } = [];

    [JsonIgnore]
    public IEnumerable<object> SecondFactors => [.. Fido2s, .. U2fs, .. YubiKeys, .. Otps.Cast<object>()];
}
