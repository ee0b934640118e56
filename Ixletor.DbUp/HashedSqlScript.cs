using System.Security.Cryptography;
using System.Text;
using DbUp.Engine;

namespace Ixletor.DbUp;

/// <summary>
/// Represents a SQL script name consisting of a plain filename, followed by a '#' character,
/// with the script content's hash appended as a Base64 string.
/// This structure allows tracking both the logical name of a script and its exact content,
/// so that when a script file is updated, the change can be detected and treated as a new script version.
/// </summary>
public sealed class HashedSqlScript(string plainName, string contentHash)
{
    public string PlainName { get; } = plainName;
    public string ContentHash { get; } = contentHash;

    public override string ToString() => PlainName + "#" + ContentHash;

    /// <summary>
    /// The hash is always recomputed from the contents, never taken from the name, so a stale
    /// suffix is replaced. A name without '#' is kept whole as the plain name.
    /// </summary>
    public static HashedSqlScript FromScript(SqlScript script) => new(
        TryParse(script.Name, out var parsedScript) ? parsedScript!.PlainName : script.Name,
        GenerateHash(script.Contents));

    /// <summary>
    /// Tries to split the combined plainName+contentHash into two parts, where the plainName is everything
    /// up to the first '#' and the content hash is everything after the '#', such as the Base64 string
    /// that forms the hash of the file's contents.
    /// </summary>
    public static bool TryParse(string combinedName, out HashedSqlScript? result)
    {
        // Only the first '#' splits, so a Base64 hash (which never contains '#') stays whole; a
        // '#' inside the plain name would end the name early.
        var splitter = combinedName.IndexOf('#');
        if (splitter == -1)
        {
            result = null;
            return false;
        }
        // A trailing '#' yields an empty hash and a leading '#' an empty plain name; both still
        // parse as true.
        result = new HashedSqlScript(
            combinedName[..splitter],
            combinedName[(splitter + 1)..]
            );
        return true;
    }

    /// <summary>
    /// Splits the combined plainName+contentHash into two parts, where the plainName is everything
    /// up to the first '#' and the content hash is everything after the '#', such as the Base64 string
    /// that forms the hash of the file's contents. Returns null if the string does not contain a '#'
    /// character.
    /// </summary>
    public static HashedSqlScript? Parse(string combinedName)
    {
        if (TryParse(combinedName, out var result))
            return result;
        return null;
    }

    /// <param name="content">The string to hash.</param>
    /// <returns>The MD5 hash of the string, encoded as Base64.</returns>
    public static string GenerateHash(string content)
    {
        // Must match EmbeddedScriptWithHashInNameProvider.GenerateHash byte for byte, or names
        // built here will not match journaled names. Example: MD5 gives 16 bytes, encoded as a
        // 24-character Base64 string ending in "==".
        var data = MD5.HashData(Encoding.UTF8.GetBytes(content));
        return Convert.ToBase64String(data);
    }
}
