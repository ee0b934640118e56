/*
 * Checks a YubiKey OTP against a Yubico verify 2.0 endpoint. ValidateAsync sends the client id, a
 * fresh nonce and the OTP, signed by Sign with HMAC-SHA1. It then parses the key=value lines of
 * the reply and recomputes the reply's signature over its other pairs. The result is valid only
 * when that signature matches, the otp and nonce come back unchanged and the status is OK.
 */
using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.Logging;

namespace Telbezo.Identity.SecondFactor;

public record YubiKeyOTPValidationResult(bool IsValid, string PublicId, string Status);

// Validates YubiKey OTPs through the Yubico verify protocol 2.0.
public class YubiKeyOTPValidator(YubiKeyConfig config, ILogger<YubiKeyOTPValidator>? logger)
{
    private static readonly HttpClient Http = new();

    public async Task<YubiKeyOTPValidationResult> ValidateAsync(string otp)
    {
        // An OTP shorter than 12 characters is used whole as its public id.
        var publicId = otp.Length >= 12 ? otp[..12] : otp;
        var nonce = Guid.NewGuid().ToString("N");
        var query = new SortedDictionary<string, string>(StringComparer.Ordinal)
        {
            ["id"] = config.ClientId,
            ["nonce"] = nonce,
            ["otp"] = otp,
        };
        // The signature is computed before h is added, so it covers id, nonce and otp in ordinal
        // key order; the URL escapes the values but the signed text does not.
        query["h"] = Sign(query);
        var url = config.Url + "?" + string.Join("&", query.Select(x => $"{x.Key}={Uri.EscapeDataString(x.Value)}"));

        var body = await Http.GetStringAsync(url);
        var answer = body.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(x => x.Split('=', 2))
            .Where(x => x.Length == 2)
            .ToDictionary(x => x[0], x => x[1]);

        var status = answer.GetValueOrDefault("status") ?? "NO_STATUS";
        var h = answer.GetValueOrDefault("h");
        answer.Remove("h");
        // A reply without h leaves h null, which never equals a computed signature.
        if (h != Sign(new SortedDictionary<string, string>(answer, StringComparer.Ordinal)))
            status = "BAD_RESPONSE_SIGNATURE";
        else if (answer.GetValueOrDefault("otp") != otp || answer.GetValueOrDefault("nonce") != nonce)
            status = "BAD_RESPONSE_ECHO";

        logger?.LogInformation("YubiKey OTP of {publicId}: {status}", publicId, status);
        return new YubiKeyOTPValidationResult(status == "OK", publicId, status);
    }

    // HMAC-SHA1 over the sorted key=value pairs, base64
    private string Sign(SortedDictionary<string, string> values)
    {
        using var hmac = new HMACSHA1(Convert.FromBase64String(config.Key));
        var text = string.Join("&", values.Select(x => $"{x.Key}={x.Value}"));
        return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(text)));
    }
}
