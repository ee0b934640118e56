using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using DbUp;
using DbUp.Engine;
using DbUp.Engine.Transactions;

namespace Ixletor.DbUp;

/// <summary>
/// Provides scripts from an embedded assembly, where each script is named in the format &lt;resourcename&gt;#&lt;contenthash&gt;.
/// The scripts are returned in the order of their names.
/// When the content of a script changes, a new &lt;contenthash&gt; is generated and the script will be executed again.
/// </summary>
public class EmbeddedScriptWithHashInNameProvider(Assembly assembly, Func<string, bool> filter) : IScriptProvider
{
    /// <summary>
    /// Every call rereads and rehashes every matching resource, so a script whose text changed gets
    /// a new name and DbUp runs it again.
    /// </summary>
    public IEnumerable<SqlScript> GetScripts(IConnectionManager connectionManager)
    {
        var scriptAssemblies = new[] { assembly };
        var options = new SqlScriptOptions();
        var encoding = DbUpDefaults.DefaultEncoding;

        var allScripts = new List<SqlScript>();
        // Ordinal-insensitive default string ordering of the full name sorts by resource name
        // first; the hash suffix only matters between identical resource names.
        allScripts.AddRange(scriptAssemblies
            .Select(a => Tuple.Create(a, a.GetManifestResourceNames().Where(filter).ToArray()))
            .SelectMany(t => t.Item2.Select(resourceName =>
            {
                // Byte-order marks are detected, so a UTF-8 file with or without BOM yields the
                // same content and the same hash.
                using var reader = new StreamReader(t.Item1.GetManifestResourceStream(resourceName)!, encoding, true);
                var content = reader.ReadToEnd();
                return new SqlScript(
                  $"{resourceName}#{GenerateHash(content)}",
                  content,
                  options);
            }))
            .OrderBy(sqlScript => sqlScript.Name));
        return allScripts;
    }

    /// <param name="content">The string to hash.</param>
    /// <returns>The MD5 hash of the string, encoded as Base64.</returns>
    public static string GenerateHash(string content)
    {
        var data = MD5.HashData(Encoding.UTF8.GetBytes(content));
        return Convert.ToBase64String(data);
    }
}
