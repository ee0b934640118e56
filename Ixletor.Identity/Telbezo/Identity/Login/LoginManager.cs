/*
 * Runs the td13 sign-in in stages. TryToSignIn checks the tenant, user name and password, and then
 * either returns the analyser's result, which can demand a second factor, or signs in directly.
 * For keys, StartFidoAuthentication caches one set of options per kind under the subject id, and
 * FidoAuthenticateUser later removes them from the cache and checks the answer against them, so
 * the two calls must come in that order and within the cache lifetime. OtpAuthenticateUser needs
 * no prior step. Every successful path ends in SignIn, which issues the cookie.
 */
using System.Buffers.Binary;
using System.Globalization;
using System.Security.Claims;
using System.Security.Cryptography;
using Fido2NetLib;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Logging;
using Telbezo.Identity.Model;
using Telbezo.Identity.SecondFactor;
using Telbezo.Identity.Td13;
using Telbezo.Utils.Web;

namespace Telbezo.Identity.Login;

/// <summary>
/// The td13 sign-in: user name, password and tenant, then, where the user needs one, a second
/// factor (TOTP or YubiKey OTP, FIDO2 or U2F key); success signs in with the "Cookies" scheme.
/// </summary>
public class LoginManager(
    Td13IdentityRepository repository,
    SecondFactorCapabilityAnalyser analyser,
    TdIdentityDbContext db,
    IFido2Generator fido2Generator,
    YubiKeyOTPValidator yubiKeyValidator,
    IDistributedCache cache,
    ILogger<LoginManager> logger)
{
    private const string WrongLogin = "Anmeldung fehlgeschlagen. (Benutzername oder Kennwort falsch)";
    private const string TokenFailed = "Die Anmeldung mit dem Token ist fehlgeschlagen.";
    /// <summary>
    /// Cached options expire five minutes after StartFidoAuthentication, and a later answer then
    /// finds empty options and fails.
    /// </summary>
    private static readonly DistributedCacheEntryOptions OptionsLifetime = new() { AbsoluteExpirationRelativeToNow = TimeSpan.FromMinutes(5) };

    public async Task<LoginResult> TryToSignIn(HttpContext httpContext, string clientId, LoginData data)
    {
        if (string.IsNullOrEmpty(data.Tenant))
        {
            return new FailedLoginResult("Es wurde kein Mandant angegeben!");
        }

        // An empty user name skips the lookup. An unknown user and a wrong password produce the
        // same message, so a caller cannot tell which one failed.
        var subject = string.IsNullOrEmpty(data.Username) ? null : await repository.FindSubject(data.Username, data.Tenant);
        if (subject == null || !PasswordHash.ValidatePassword(data.Password, subject.PasswordHash))
        {
            logger.LogInformation("td13 login of {user} at {tenant} for {client} refused", data.Username, data.Tenant, clientId);
            return new FailedLoginResult(WrongLogin);
        }

        // A non-null result from the analyser is returned unchanged; only null, meaning no further
        // step, leads straight to SignIn.
        return await analyser.Analyse(subject) ?? await SignIn(httpContext, subject);
    }

    /// <summary>Assertion options (JSON) for the user's U2F and FIDO2 keys, null where there are none; kept for the answer.</summary>
    public (string? u2fOptions, string? fido2Options) StartFidoAuthentication(RequiresSecondFactorLoginResult result)
    {
        // First throws when no user-tenant row has the subject id.
        var userId = db.UserTenants.Where(x => x.Id == result.SubjectId).Select(x => x.UserId).First();
        var u2fs = db.U2FDevices.Where(x => x.UserId == userId).ToArray();
        var fido2s = db.Fido2Devices.Where(x => x.UserId == userId).ToArray();

        var u2fOptions = u2fs.Length > 0 ? fido2Generator.GetAssertionOptions(u2fs) : null;
        var fido2Options = fido2s.Length > 0 ? fido2Generator.GetAssertionOptions(fido2s) : null;
        // An empty string is cached for a kind with no devices, so IsOption later rejects any
        // credential of that kind.
        cache.SetString(U2fKey(result.SubjectId), u2fOptions ?? string.Empty, OptionsLifetime);
        cache.SetString(Fido2Key(result.SubjectId), fido2Options ?? string.Empty, OptionsLifetime);
        return (u2fOptions, fido2Options);
    }

    public async Task<LoginResult> FidoAuthenticateUser(HttpContext httpContext, string clientId, int subjectId, AuthenticatorAssertionRawResponse response)
    {
        // the options are good for one answer
        var fido2Options = await TakeOptions(Fido2Key(subjectId));
        var u2fOptions = await TakeOptions(U2fKey(subjectId));
        var subject = await repository.FindSubject(subjectId);
        var id = response.RawId;

        try
        {
            // The FIDO2 options are tried first; a credential id they offered is never checked
            // against the U2F devices.
            if (subject != null && fido2Generator.IsOption(fido2Options, id))
            {
                var device = await db.Fido2Devices.FirstOrDefaultAsync(x => x.UserId == subject.UserId && x.CredentialId == id);
                // The tuple pattern matches only a valid result and binds the returned signature
                // counter.
                if (device != null && (await fido2Generator.Verify(response, fido2Options, device)) is (true, var counter))
                {
                    // The stored counter is the value the library compares the next assertion
                    // against.
                    device.SignatureCounter = counter;
                    await db.SaveChangesAsync();
                    return await SignIn(httpContext, subject);
                }
            }
            else if (subject != null && fido2Generator.IsOption(u2fOptions, id))
            {
                var device = await db.U2FDevices.FirstOrDefaultAsync(x => x.UserId == subject.UserId && x.KeyHandle == id);
                if (device != null && (await fido2Generator.Verify(response, u2fOptions, device)) is (true, var counter))
                {
                    device.CounterDevice = counter;
                    await db.SaveChangesAsync();
                    return await SignIn(httpContext, subject);
                }
            }
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "FIDO assertion of subject {subjectId} for {client}", subjectId, clientId);
        }

        return new FailedLoginResult(TokenFailed);
    }

    /// <summary>A 6-digit TOTP of one of the user's OTP devices, or a YubiKey OTP of one of the user's YubiKeys.</summary>
    public async Task<LoginResult> OtpAuthenticateUser(HttpContext httpContext, string clientId, int subjectId, string otp)
    {
        var subject = await repository.FindSubject(subjectId);
        if (subject == null)
        {
            return new FailedLoginResult(TokenFailed);
        }

        // After trimming, exactly six ASCII digits count as a TOTP, for example "123456"; anything
        // else, such as "12345a", goes to yubiKeyValidator.
        otp = otp.Trim();
        if (otp.Length == 6 && otp.All(char.IsAsciiDigit))
        {
            var secrets = await db.OtpDevices.Where(x => x.UserId == subject.UserId).Select(x => x.Secret).ToListAsync();
            // One matching secret among all of the user's OTP devices is enough.
            return secrets.Any(x => IsTotp(x, otp))
                ? await SignIn(httpContext, subject)
                : new FailedLoginResult("Das Einmalkennwort ist falsch.");
        }

        var result = await yubiKeyValidator.ValidateAsync(otp);
        if (!result.IsValid)
        {
            logger.LogInformation("YubiKey OTP of subject {subjectId} for {client}: {status}", subjectId, clientId, result.Status);
            return new FailedLoginResult($"Der YubiKey-Code wurde abgelehnt ({result.Status}).");
        }

        var publicIds = await db.YubiKeys.Where(x => x.UserId == subject.UserId).Select(x => x.PublicId).ToListAsync();
        // A valid YubiKey OTP signs in only if its public id is registered to this user.
        return publicIds.Contains(result.PublicId)
            ? await SignIn(httpContext, subject)
            : new FailedLoginResult("Dieser YubiKey ist für den Benutzer nicht registriert.");
    }

    private async Task<LoginResult> SignIn(HttpContext httpContext, Td13Subject subject)
    {
        var sid = Guid.NewGuid().ToString();
        // Naming "name" and "role" as the name and role claim types lets Identity.Name read the
        // "name" claim added below.
        var identity = new ClaimsIdentity("Cookies", "name", "role");
        identity.AddClaims([
            new Claim("sub", subject.UserId.ToString(CultureInfo.InvariantCulture)),
            new Claim("name", subject.UserName),
            new Claim("ltenant", subject.Tenant),
            new Claim("sid", sid),
            new Claim("id", sid),
            new Claim("auth_time", DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture), ClaimValueTypes.Integer64),
        ]);
        await httpContext.SignInAsync("Cookies", new ClaimsPrincipal(identity));
        return new SucceededLoginResult();
    }

    /// <summary>
    /// Reading and then removing makes cached options good for a single answer; a missing key gives
    /// an empty string.
    /// </summary>
    private async Task<string> TakeOptions(string key)
    {
        var options = await cache.GetStringAsync(key) ?? string.Empty;
        await cache.RemoveAsync(key);
        return options;
    }

    /// <summary>
    /// For subject 42 the keys are "td13.fido2.42" and "td13.u2f.42".
    /// </summary>
    private static string Fido2Key(int subjectId) => $"td13.fido2.{subjectId}";
    private static string U2fKey(int subjectId) => $"td13.u2f.{subjectId}";

    // RFC 6238 with HMAC-SHA1, 30-second steps, one step of drift either way
    private static bool IsTotp(byte[] secret, string otp)
    {
        using var hmac = new HMACSHA1(secret);
        // At Unix time 95, step is 3, so the codes for counters 2, 3 and 4 are accepted: those
        // from the previous, current and next 30-second windows.
        var step = DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 30;
        for (var i = step - 1; i <= step + 1; i++)
        {
            var counter = new byte[8];
            BinaryPrimitives.WriteInt64BigEndian(counter, i);
            var hash = hmac.ComputeHash(counter);
            // The low four bits of the last hash byte pick an offset from 0 to 15. The four bytes
            // read from there lose their top bit and are reduced modulo one million, and "D6" pads
            // the result, so 1234 becomes "001234".
            var code = (BinaryPrimitives.ReadInt32BigEndian(hash.AsSpan(hash[^1] & 0x0f)) & 0x7fffffff) % 1_000_000;
            if (code.ToString("D6", CultureInfo.InvariantCulture) == otp)
            {
                return true;
            }
        }
        return false;
    }
}
