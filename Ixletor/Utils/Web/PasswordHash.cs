/*
 * Password hashes as self-describing text "iterations:salt:hash" (salt and hash Base64),
 * made with PBKDF2 (HMAC-SHA256).
 */
using System.Security.Cryptography;

namespace Telbezo.Utils.Web;

public static class PasswordHash
{
    /// <summary>
    /// The count is written into every hash. ValidatePassword reads the count back from the text,
    /// so hashes made with an older count still verify if this number changes.
    /// </summary>
    private const int Iterations = 100_000;
    private const int SaltSize = 16;
    private const int HashSize = 32;

    public static string CreateHash(string password)
    {
        var salt = RandomNumberGenerator.GetBytes(SaltSize);
        var hash = Rfc2898DeriveBytes.Pbkdf2(password, salt, Iterations, HashAlgorithmName.SHA256, HashSize);
        // A 16-byte salt is 24 Base64 characters and a 32-byte hash is 44, which gives "100000:<24
        // chars>:<44 chars>".
        return $"{Iterations}:{Convert.ToBase64String(salt)}:{Convert.ToBase64String(hash)}";
    }

    /// <summary>False for a missing or malformed hash.</summary>
    public static bool ValidatePassword(string password, string? correctHash)
    {
        var parts = correctHash?.Split(':');
        if (parts is not { Length: 3 } || !int.TryParse(parts[0], out var iterations))
        {
            return false;
        }

        try
        {
            var salt = Convert.FromBase64String(parts[1]);
            var hash = Convert.FromBase64String(parts[2]);
            // The hash is derived at the stored hash's length, so stored hashes of another size
            // still compare. FixedTimeEquals takes the same time wherever the bytes differ.
            var test = Rfc2898DeriveBytes.Pbkdf2(password, salt, iterations, HashAlgorithmName.SHA256, hash.Length);
            return CryptographicOperations.FixedTimeEquals(hash, test);
        }
        catch (FormatException)
        {
            // Bad Base64 in the salt or the hash part ends here as a failed check.
            return false;
        }
    }
}
