/*
 * Sets up the identity web host. ConfigureServices registers storage, cookie sign-in, the
 * OpenIddict authorization server with local token validation, the tenant connection strings, the
 * second-factor validators and the login services. ConfigureApplication builds the request
 * pipeline. Main creates a Program and hands the arguments to ProgramBase.Run, and both overrides
 * here call the base implementation first. Certificates come from LoadCertificates, and where it
 * yields none OpenIddict falls back to development certificates. The tenants configuration feeds
 * both the ConnectionStringProvider singleton and the database upgrade worker, which gets only the
 * connection strings that tenants actually name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.HttpOverrides;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;
using OpenIddict.Validation.AspNetCore;
using Serilog;
using Telbezo.Identity;
using Telbezo.Identity.Configuration;
using Telbezo.Identity.Legacy;
using Telbezo.Identity.Login;
using Telbezo.Identity.Model;
using Telbezo.Identity.SecondFactor;
using Telbezo.Identity.Td13;
using Telbezo.Utils.Web;
using Telbezo.Utils.Web.Middlewares;
using Ixletor.DbUp;
using Ixletor.Identity.Controllers.Connect;
using Ixletor.Identity.Services;

namespace Ixletor.Identity;

public class Program : ProgramBase
{
    public static void Main(string[] args)
    {
        var program = new Program();
        program.Run(args);
    }

    public override void ConfigureApplication(WebApplication app, IConfiguration configuration, IServiceProvider services)
    {
        // The base pipeline setup runs before anything added here, so its middleware sits in front
        // of session, routing and authentication.
        base.ConfigureApplication(app, configuration, services);

        // Session state is kept in the IDistributedCache registered by AddDistributedMemoryCache
        // in ConfigureServices, with the 30-second idle timeout set there.
        app.UseSession();
        app.UseForwardedHeaders();

        app.MapStaticAssets();

        // Routing comes before authentication, authorization and antiforgery so that those steps
        // already know the selected endpoint, and the components and controllers mapped below are
        // reached only after them.
        app.UseRouting();

        app.UseAuthentication();
        app.UseAuthorization();

        // Antiforgery has to follow UseAuthentication and UseAuthorization and precede the Razor
        // component endpoints, which check the antiforgery token on form posts.
        app.UseAntiforgery();

        // AddAdditionalAssemblies makes routable components in the Client assembly reachable as
        // well, for both server and WebAssembly rendering.
        app.MapRazorComponents<Components.App>()
            .AddInteractiveServerRenderMode()
            .AddInteractiveWebAssemblyRenderMode()
            .AddAdditionalAssemblies(typeof(Client.Routes).Assembly);

        app.UseMiddleware<RestartOnIdleMiddleware>();

        app.MapControllers();
    }

    public override void ConfigureServices(IServiceCollection services, IConfiguration configuration)
    {
        base.ConfigureServices(services, configuration);

        // Only when this setting is present are data protection keys written to disk and
        // ApplicationDbContext registered with its SQLite file; otherwise neither registration
        // happens in this method.
        var path = configuration.GetValue<string>("PersistKeysToFileSystem");

        if (!string.IsNullOrEmpty(path))
        {
            // Define the directory to store data protection keys in plain text
            // (for test purposes only)

            var cachePath = Path.Combine(path, "bravizo");
            if (!Directory.Exists(cachePath))
            {
                Directory.CreateDirectory(cachePath);
            }

            // Keys go to path/keys/bravizo while the SQLite database lives in path/bravizo, so the
            // two directories are kept apart.
            var keysPath = Path.Combine(path, "keys", "bravizo");
            if (!Directory.Exists(keysPath))
            {
                Directory.CreateDirectory(keysPath);
            }

            // A fixed application name together with the persisted key directory keeps protected
            // payloads, such as the authentication cookie, readable after a restart and by other
            // instances that use the same name and directory.
            services.AddDataProtection()
                .SetApplicationName("bravizo")
                .PersistKeysToFileSystem(new DirectoryInfo(keysPath));

            // Configure the Entity Framework Core context
            services.AddDbContext<ApplicationDbContext>(options =>
            {
                // Configure the context to use SQLite.
                options.UseSqlite($"Filename={Path.Combine(cachePath, "identity.db")}");

                // Register the entity sets needed by OpenIddict.
                // Note: use the generic overload if you need to replace the default OpenIddict entities.
                options.UseOpenIddict();
            });
        }

        // The in-memory cache backs both session state and the FIDO assertion options cached by
        // LoginManager, so those entries exist only inside this process.
        services.AddDistributedMemoryCache();

        services.AddControllers();

        services.AddRazorComponents()
            .AddInteractiveServerComponents()
            .AddInteractiveWebAssemblyComponents();

        services.Configure<ForwardedHeadersOptions>(options =>
        {
            // not good for security, but we don't have another option
            options.ForwardedHeaders = ForwardedHeaders.All;
        });

        // "Cookies" is both the default scheme and the scheme that LoginManager.SignIn signs in
        // with; the two names must match, or the sign-in would target an unregistered scheme.
        services.AddAuthentication("Cookies")
            .AddCookie("Cookies", options =>
            {
                options.AccessDeniedPath = "/connect/login";
                options.LoginPath = "/connect/login";
                options.LogoutPath = "/connect/logout";

                // Setting this event replaces the default redirect, so the handler must issue the
                // redirect itself, as it does at the end.
                options.Events.OnRedirectToLogin = context =>
                {
                    // Add custom query parameters to the redirect URI
                    var clientId = context.Properties.GetParameter<string>(Constants.ParamClientId);
                    // Each of the three parameters is appended only when the challenge's
                    // authentication properties carry a non-empty value, under the name from
                    // Constants. A challenge that set only the client id therefore adds just one
                    // query pair after the ReturnUrl the cookie handler already placed in
                    // RedirectUri.
                    if (!string.IsNullOrEmpty(clientId))
                    {
                        context.RedirectUri = Microsoft.AspNetCore.WebUtilities.QueryHelpers.AddQueryString(context.RedirectUri, Constants.ParamClientId, clientId);
                    }

                    // Add custom query parameters to the redirect URI
                    var db = context.Properties.GetParameter<string>(Constants.ParamDb);
                    if (!string.IsNullOrEmpty(db))
                    {
                        context.RedirectUri = Microsoft.AspNetCore.WebUtilities.QueryHelpers.AddQueryString(context.RedirectUri, Constants.ParamDb, db);
                    }

                    // Add custom query parameters to the redirect URI
                    var server = context.Properties.GetParameter<string>(Constants.ParamServer);
                    if (!string.IsNullOrEmpty(server))
                    {
                        context.RedirectUri = Microsoft.AspNetCore.WebUtilities.QueryHelpers.AddQueryString(context.RedirectUri, Constants.ParamServer, server);
                    }

                    // Perform the redirect
                    context.Response.Redirect(context.RedirectUri);

                    // The response already holds the redirect, so nothing is left to await.
                    return Task.CompletedTask;
                };
            });

        // Both certificates are null when a configured signing certificate file does not exist,
        // which selects the development certificates below.
        var (certSigning, certEncrypt) = LoadCertificates(configuration);

        // Register the OpenIddict services.
        services.AddOpenIddict()

            // Register the OpenIddict core components.
            .AddCore(options =>
            {
                // Configure OpenIddict to use the EF Core stores/models.
                options.UseEntityFrameworkCore()
                    .UseDbContext<ApplicationDbContext>();
            })

            // Register the OpenIddict server components.
            .AddServer(options =>
            {
                // OpenIddict validates requests on these paths first, and the passthrough options
                // further down then hand them on to the application's own actions.
                options.SetAuthorizationEndpointUris("/i/connect/authorize")
                    .SetEndSessionEndpointUris("/i/connect/logout")
                    .SetUserInfoEndpointUris("/i/connect/userinfo")
                    .SetTokenEndpointUris("/i/connect/token");

                // Only these three grant types are accepted, and the authorization code flow
                // additionally requires PKCE, as set below.
                options.AllowAuthorizationCodeFlow()
                    .AllowClientCredentialsFlow()
                    .AllowRefreshTokenFlow();

                options.RegisterScopes("profile");
                // The registered claims and scopes are advertised in the discovery document;
                // SignIn in LoginManager is where sub, name and id are actually put on the user.
                options.RegisterClaims("family_name", "given_name", "name", "sub", "id");

                if (certSigning != null)
                {
                    // GetECDsaPrivateKey returns null for a certificate without an EC key, such as
                    // an RSA one, so that certificate is added whole as a signing certificate
                    // instead.
                    var eDsa = certSigning.GetECDsaPrivateKey();
                    if (eDsa != null)
                    {
                        Log.Debug("AddSigningKey {crt}", certSigning.Subject);
                        options.AddSigningKey(new ECDsaSecurityKey(eDsa));
                    }
                    else
                    {
                        Log.Debug("AddEncryptionCertificate {crt}", certSigning.Subject);
                        options.AddSigningCertificate(certSigning);
                    }
                }
                else
                {
                    Log.Debug("AddDevelopmentSigningCertificate");
                    options.AddDevelopmentSigningCertificate();
                }

                // The encryption certificate is chosen independently of the signing one, so a real
                // signing certificate can be paired with a development encryption certificate.
                if (certEncrypt != null)
                {
                    Log.Debug("AddEncryptionCertificate {crt}", certEncrypt.Subject);
                    options.AddEncryptionCertificate(certEncrypt);
                }
                else
                {
                    Log.Debug("AddDevelopmentEncryptionCertificate");
                    options.AddDevelopmentEncryptionCertificate();
                }

                // Force client applications to use Proof Key for Code Exchange (PKCE).
                options.RequireProofKeyForCodeExchange();

                // Register the ASP.NET Core host and configure the ASP.NET Core-specific options.
                options.UseAspNetCore()
                    .EnableEndSessionEndpointPassthrough()
                    .EnableAuthorizationEndpointPassthrough()
                    .EnableUserInfoEndpointPassthrough()
                    .EnableTokenEndpointPassthrough();

                // Access tokens are then issued as signed JWTs that resource servers can read
                // without the encryption key.
                options.DisableAccessTokenEncryption();

                // Without rolling, a refresh token is reused until it expires instead of being
                // replaced on each use.
                options.DisableRollingRefreshTokens();
            })

            // Register the OpenIddict validation components.
            .AddValidation(options =>
            {
                // Import the configuration from the local OpenIddict server instance.
                options.UseLocalServer();

                // Register the ASP.NET Core host.
                options.UseAspNetCore();
            });

        services.AddTransient<UserStore>();

        services.AddHostedService<Worker>();

        // AsEnumerable yields the section's own key with a null value, which the filter drops,
        // plus entries such as "ConnectionStrings:td13". Removing the prefix turns that into
        // "td13"; a nested key "ConnectionStrings:a:b" becomes "a:b".
        var connectionStrings = configuration.GetSection("ConnectionStrings")
            .AsEnumerable()
            .Where(x => !string.IsNullOrEmpty(x.Key) && !string.IsNullOrEmpty(x.Value))
            .ToDictionary(x => x.Key.Replace("ConnectionStrings:", ""), x => x.Value ?? string.Empty);
        // A missing Tenants section gives an empty array, so no tenant connection strings and an
        // upgrade worker with nothing to do.
        var tenants = configuration.GetSection("Tenants").Get<Tenant[]>() ?? [];

        var cscache = new ConnectionStringProvider(connectionStrings, tenants);
        services.AddSingleton(cscache);

        // A tenant whose DB name has no matching connection string yields an empty string, which
        // is then dropped. With tenants naming "x" and "y" and only "x" configured, one string is
        // passed on.
        var tenantConnectionStrings = tenants.Select(x =>
                connectionStrings.TryGetValue(x.DB, out var cs1) ? cs1 : string.Empty)
            .Where(x => !string.IsNullOrEmpty(x))
            .ToArray();
        services.AddHostedService<DbUp.Worker>(sp => new DbUp.Worker(tenantConnectionStrings,
            sp.GetRequiredService<ILogger<DbUp.Worker>>()));

        services.AddHttpContextAccessor();
        services.AddHttpClient();

        services.AddDbContext<TdIdentityDbContext>(options => options.UseSqlServer(configuration.GetConnectionString("td13identity")));

        // The Uri constructor throws when Hosting:Domain is missing or not an absolute URI, which
        // stops startup.
        var fido2Origin = new Uri(configuration["Hosting:Domain"]!);

        services.AddFido2(options =>
        {
            // The host becomes the relying party domain, and the absolute URI is the only allowed
            // origin.
            options.ServerDomain = fido2Origin.Host;
            options.ServerName = "FIDO2 Server";
            options.Origins = new HashSet<string> { fido2Origin.AbsoluteUri };
            options.TimestampDriftTolerance = 1000;
        });

        // The YubiKey settings are bound once at startup and captured by the factory, so later
        // configuration changes are not seen.
        var yubiKeyConfig = new YubiKeyConfig();
        configuration.GetSection("Yubikey").Bind(yubiKeyConfig);
        services.AddTransient(sp => new YubiKeyOTPValidator(
            yubiKeyConfig,
            sp.GetService<ILogger<YubiKeyOTPValidator>>()));

        services.AddSingleton(sp => new FidoAppIdProvider(
            configuration.GetValue<string>("Fido:AppId"),
            configuration.GetValue<string>("Fido:RpId"),
            configuration.GetValue<string>("Fido:Origin"),
            sp.GetService<ILogger<FidoAppIdProvider>>()));

        // Each call of the delegate creates a new scope, so the singleton receives a scoped
        // TdIdentityDbContext instead of holding a single one for its whole lifetime.
        services.AddSingleton(sp => new TenantIdProvider(() =>
            sp
                .CreateScope()
                .ServiceProvider
                .GetService<TdIdentityDbContext>()));

        // GetConnectionString returns null when "td13" is not configured, and that null is passed
        // unchanged to the factory.
        var dbConnectionString = configuration.GetConnectionString("td13");
        services.AddSingleton(sp => new Td13ConnectionFactory(dbConnectionString,
            sp.GetService<ILogger<Td13ConnectionFactory>>()));
        services.AddSingleton<Td13IdentityRepository>();
        services.AddTransient<IIdentityRepository, IdentityRepository>();
        services.AddTransient<SecondFactorCapabilityAnalyser>();
        services.AddTransient<LoginManager>();

        services.AddSession(o => o.IdleTimeout = TimeSpan.FromSeconds(30));

        services.AddTransient<IFido2Generator, Fido2Generator>();

        services.AddTransient<TdTokenIdentityProvider>();
        // The factory resolves from the provider that built it, so each call returns a new
        // transient TdTokenIdentityProvider.
        services.AddTransient(sp => new Func<TdTokenIdentityProvider>(() => sp.GetRequiredService<TdTokenIdentityProvider>()));
    }
    
    /// <summary>
    /// Both certificates come from CertHelper, and the default tuple, both null, is returned early
    /// only for a configured file that does not exist.
    /// </summary>
    private (X509Certificate2? certSigning, X509Certificate2? certEncrypt) LoadCertificates(IConfiguration configuration)
    {
        var fileToLoad = configuration.GetValue<string>("SigningCertFile");
        // An empty or missing setting skips the existence check and passes the empty value on to
        // CertHelper.
        if (!string.IsNullOrEmpty(fileToLoad))
        {
            if (!File.Exists(fileToLoad))
            {
                Log.Warning("file not found: {file}", fileToLoad);
                return default;
            }
        }

        // dispose: false keeps the shared Serilog logger alive when this factory is collected.
        var serilog = new LoggerFactory().AddSerilog(Log.Logger, dispose: false);
        var logger = serilog.CreateLogger<Program>();

        return CertHelper.LoadSigningAndEncryptionCerts(fileToLoad, logger);
    }
}
