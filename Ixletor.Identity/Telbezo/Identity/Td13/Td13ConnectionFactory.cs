/*
 * Opens SQL Server connections for the td13 queries. A failed open is logged, the connection
 * disposed and the exception rethrown, so callers get either an open connection they must dispose
 * or an exception.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;

namespace Telbezo.Identity.Td13;

/// <summary>Opens connections to the td13 identity database (connection "td13").</summary>
public class Td13ConnectionFactory(string? connectionString, ILogger<Td13ConnectionFactory>? logger)
{
    public async Task<SqlConnection> OpenAsync()
    {
        var connection = new SqlConnection(connectionString);
        try
        {
            await connection.OpenAsync();
            return connection;
        }
        catch (Exception ex)
        {
            logger?.LogError(ex, "td13 connection");
            await connection.DisposeAsync();
            throw;
        }
    }
}
