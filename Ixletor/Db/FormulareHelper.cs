/*
 * Splits form entries into name and value at the first colon, and joins such a pair back.
 */
namespace Ixletor.Db;

public static class FormulareHelper {
    public static (string Key, string Value)[] Split(IEnumerable<string> formulare) {
        return formulare.Select(x => {
            var index = x.IndexOf(":");
            // An entry with no colon or a leading colon is dropped; "a:b:c" gives ("a", "b:c").
            if (index <= 0) {
                return Array.Empty<string>();
            }
            return new[] { x[.. index], x[(index + 1)..] };
        }).Where(x => x.Length == 2).Select(x => (x[0], x[1])).ToArray();
    }

    public static string Merge((string, string) x) {
        return x.Item1 + ":" + x.Item2;
    }
}
