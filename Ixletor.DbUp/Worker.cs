using DbUp;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Ixletor.DbUp;

/// <summary>
/// Ensures that migrations are applied to the database.
/// </summary>
/// <param name="connectionStrings">An array of database connection strings to apply migrations to.</param>
/// <param name="logger">The logger to log migration results.</param>
public class Worker(string[] connectionStrings, ILogger<Worker> logger) : IHostedService
{
    public async Task StartAsync(CancellationToken cancellationToken)
    {
        // Databases are upgraded one after another; a failing upgrade throws its error, so the
        // service does not start as if the migrations had been applied.
        foreach (var cs in connectionStrings)
        {
            // Cancellation only prevents starting an upgrade; one already running continues.
            await Task.Run(() => Upgrade(cs), cancellationToken);
        }
    }

    private void Upgrade(string connectionString)
    {
        var result = DeployChanges.To.SqlDatabase(connectionString)
           .WithScripts(new EmbeddedScriptWithHashInNameProvider(System.Reflection.Assembly.GetExecutingAssembly(), s => s.EndsWith(".sql", StringComparison.OrdinalIgnoreCase)))
           .LogTo(logger)
           .Build()
           .PerformUpgrade();
        if (!result.Successful)
            throw result.Error;
    }

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
}
