// Sample-data loader for the SQL Server stand-in: runs .sql files (batches split on GO lines) against one database;
// with --dbup it first applies the tenant schema (the Ixletor.DbUp scripts) to that database.
// Usage: Loader [--dbup] "<connection string>" file.sql ...
using System.Text.RegularExpressions;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;

namespace SampleData;

public static class Loader
{
    public static async Task<int> Main(string[] args)
    {
        var files = args.Where(x => x != "--dbup").ToArray();
        if (files.Length == 0)
        {
            Console.Error.WriteLine("usage: Loader [--dbup] \"<connection string>\" file.sql ...");
            return 1;
        }
        if (args.Contains("--dbup"))
        {
            await Migrate(files[0]);
        }
        foreach (var file in files[1..])
        {
            await RunFile(files[0], file);
            Console.WriteLine($"{file}: loaded");
        }
        return 0;
    }

    public static async Task Migrate(string connectionString)
    {
        using var logging = LoggerFactory.Create(x => x.AddSimpleConsole());
        await new Ixletor.DbUp.Worker([connectionString], logging.CreateLogger<Ixletor.DbUp.Worker>()).StartAsync(default);
    }

    public static async Task RunFile(string connectionString, string file)
    {
        await using var connection = new SqlConnection(connectionString);
        await connection.OpenAsync();
        foreach (var batch in Regex.Split(await File.ReadAllTextAsync(file), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
        {
            if (!string.IsNullOrWhiteSpace(batch))
            {
                await using var command = new SqlCommand(batch, connection);
                await command.ExecuteNonQueryAsync();
            }
        }
    }
}
