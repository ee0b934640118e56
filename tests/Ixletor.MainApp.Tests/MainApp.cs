/*
 * Hosts the main app in memory for the integration tests, connected to a SqlServerStandIn server,
 * and makes the bearer tokens its requests carry. The constructor starts the database server and
 * builds a WebApplicationFactory whose JwtBearer and OpenIdConnect schemes read a fixed
 * configuration holding the random key, so tokens from Token validate and no identity server is
 * contacted. NewTenant creates one database per call, runs the DbUp worker and Seed.sql over it,
 * and returns a Tenant with a signed-in client. xUnit shares one instance across the collection
 * and disposes it after the last test.
 */
using System.Net.Http.Headers;
using System.Reflection;
using System.Security.Cryptography;
using Dapper;
using Ixletor.MainApp;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Protocols;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;
using Microsoft.IdentityModel.Tokens;
using StandIn.SqlServer;

namespace Ixletor.MainApp.Tests;

/// <summary>
/// The main app over the SQL stand-in. Users sign in with bearer tokens that the program's JwtBearer checks
/// against this test's signing key, given as the identity server's configuration (no identity server runs).
/// </summary>
public sealed class MainApp : IDisposable
{
    public const string IdSrv = "https://localhost:5001/i/";
    /// <summary>
    /// A new 32-byte key per process both signs the tokens and, through the configuration below,
    /// checks them.
    /// </summary>
    static readonly SymmetricSecurityKey Key = new(RandomNumberGenerator.GetBytes(32));
    /// <summary>
    /// Holds the database server's data files and is deleted in Dispose.
    /// </summary>
    readonly string _dir = Directory.CreateTempSubdirectory("mainapp-tests").FullName;

    public SqlServerStandIn Sql { get; }
    public WebApplicationFactory<Program> Factory { get; }

    public MainApp()
    {
        // Connection strings are taken from Sql afterwards instead of being built from the port.
        Sql = new SqlServerStandIn(new SqlServerStandInOptions { Port = 0, DataFolder = _dir });
        Sql.Start();
        Factory = new WebApplicationFactory<Program>().WithWebHostBuilder(b =>
        {
            // Points the bravizo connection string at this server's master database. Tenant
            // databases come from NewTenant.
            b.ConfigureAppConfiguration((_, c) => c.AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["ConnectionStrings:bravizo"] = Sql.ConnectionString("master"),
            }));
            b.ConfigureTestServices(s =>
            {
                OpenIdConnectConfiguration idSrv = new()
                {
                    Issuer = IdSrv,
                    SigningKeys = { Key },
                    AuthorizationEndpoint = IdSrv + "connect/authorize",
                    EndSessionEndpoint = IdSrv + "connect/logout",
                };
                // PostConfigure runs after the program's own setup, so this static configuration
                // replaces the program's metadata source. The bearer scheme needs it to validate
                // tokens, and the OpenIdConnect scheme needs it to build the authorize and logout
                // redirects that UserTests check.
                s.PostConfigure<JwtBearerOptions>(JwtBearerDefaults.AuthenticationScheme, o =>
                    o.ConfigurationManager = new StaticConfigurationManager<OpenIdConnectConfiguration>(idSrv));
                s.PostConfigure<OpenIdConnectOptions>(Constants.AuthenticationScheme, o =>
                    o.ConfigurationManager = new StaticConfigurationManager<OpenIdConnectConfiguration>(idSrv));
            });
        });
    }

    public HttpClient Client(string? token = null)
    {
        // Redirects are not followed, so tests can read the Location header. The https base
        // address matches the redirect_uri that UserTests expect.
        HttpClient client = Factory.CreateClient(new WebApplicationFactoryClientOptions
        {
            AllowAutoRedirect = false,
            BaseAddress = new Uri("https://localhost"),
        });
        if (token != null)
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return client;
    }

    /// <summary>A token of the identity server's kind: subject "id&amp;server&amp;db", name, pvalue; for the resource r_td.</summary>
    public static string Token(int userId, string db, string audience = "r_td") => new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
    {
        Issuer = IdSrv,
        Audience = audience,
        Claims = new Dictionary<string, object>
        {
            ["sub"] = $"{userId}&127.0.0.1&{db}",
            ["name"] = "Anna Muster",
            ["pvalue"] = "4711",
        },
        SigningCredentials = new SigningCredentials(Key, SecurityAlgorithms.HmacSha256),
    });

    /// <summary>A fresh tenant database with the DbUp schema and the rows of Seed.sql.</summary>
    public async Task<Tenant> NewTenant()
    {
        // The N format gives 32 hex digits without dashes, and the leading t makes the name start
        // with a letter.
        string db = "t" + Guid.NewGuid().ToString("N");
        string cs = Sql.ConnectionString(db);
        // The DbUp worker is started with just this connection string, so the schema exists before
        // the seed runs.
        await new Ixletor.DbUp.Worker([cs], NullLogger<Ixletor.DbUp.Worker>.Instance).StartAsync(default);
        using StreamReader seed = new(Assembly.GetExecutingAssembly().GetManifestResourceStream("Ixletor.MainApp.Tests.Seed.sql")!);
        // The token's subject carries this database name, and requests through this client are
        // expected to reach this tenant.
        Tenant tenant = new(cs, Client(Token(1, db)));
        // GO is a batch separator for tools and not T-SQL, so the seed is split on lines starting
        // with GO and each batch is sent on its own.
        foreach (string batch in (await seed.ReadToEndAsync()).Split("\nGO"))
            await tenant.Execute(batch);
        return tenant;
    }

    public void Dispose()
    {
        // The data folder is deleted only after the web host and the database server have stopped.
        Factory.Dispose();
        Sql.Stop();
        Directory.Delete(_dir, true);
    }
}

/// <summary>A tenant database and a client signed in to it as user 1.</summary>
public record Tenant(string ConnectionString, HttpClient Http)
{
    public async Task Execute(string sql, object? args = null)
    {
        // Each call opens its own connection, so Tenant keeps no connection open between calls.
        await using SqlConnection c = new(ConnectionString);
        await c.ExecuteAsync(sql, args);
    }

    public async Task<List<T>> Query<T>(string sql, object? args = null)
    {
        await using SqlConnection c = new(ConnectionString);
        return (await c.QueryAsync<T>(sql, args)).ToList();
    }
}

/// <summary>
/// Ties the collection name used by the test classes to the shared MainApp, so one app and one
/// database server serve all of them. Tests in one collection run one after another.
/// </summary>
[CollectionDefinition(nameof(MainApp))]
public class MainAppCollection : ICollectionFixture<MainApp>;
