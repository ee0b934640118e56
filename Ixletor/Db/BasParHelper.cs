/*
 * Turns stored setting text into a typed value: the adhGetItem extension fetches the text from a
 * BasPar, and Parse converts it to T.
 */
using System.Globalization;

namespace Ixletor.Db;

public static class BasParHelper {
    public static T? adhGetItem<T>(this BasPar basPar, string name) {
        var value = basPar.adhGetItem(name);
        return Parse<T>(value);
    }

    public static T? Parse<T>(string value) {
        // A missing setting comes back as empty text, so it yields default(T).
        if (string.IsNullOrEmpty(value)) {
            return default;
        }
        var type = typeof(T);
        // Unparsable int text gives 0, bool is true for "1" (as adhPutItem stores it) or text
        // bool.TryParse reads as true, and dates must match yyyy.MM.dd, with or without HH:mm.
        object? result = type switch {
            Type when type == typeof(bool) => value == "1" || bool.TryParse(value, out var boolResult) && boolResult,
            Type when type == typeof(int) => int.TryParse(value, out var intResult) ? intResult : 0,
            Type when type == typeof(string) => value ?? string.Empty,
            Type when type == typeof(DateTime?) => DateTime.TryParseExact(value, ["yyyy.MM.dd", "yyyy.MM.dd HH:mm"], CultureInfo.InvariantCulture, DateTimeStyles.None, out var dateResult) ? dateResult : null,
            Type when type == typeof(DateTime) => DateTime.TryParseExact(value, ["yyyy.MM.dd", "yyyy.MM.dd HH:mm"], CultureInfo.InvariantCulture, DateTimeStyles.None, out var dateResult) ? dateResult : default,
            _ => value
        };
        return (T?)result;
    }
}
