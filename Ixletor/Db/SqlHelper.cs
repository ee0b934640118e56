/*
 * Renders a date as a quoted yyyyMMdd HH:mm literal for SQL text.
 */
namespace Ixletor.Db;

public static class SqlHelper {
    public static string SQLDatum(DateTime date) {
        return $"'{date:yyyyMMdd HH:mm}'";
    }
}
