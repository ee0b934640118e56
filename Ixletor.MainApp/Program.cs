/*
 * Configures the web host. It sets German culture and adds a policy scheme that sends each request
 * to bearer-token or cookie authentication, with OpenID Connect sign-in against the configured
 * identity server. It also registers Razor components with WebAssembly interactivity, controllers,
 * and a per-request DataContext. DataContext gets its connection string from the third
 * '&'-separated part of the user's subject claim. That part is looked up as a connection string
 * name, or else set as the catalog of the "bravizo" connection string. ConfigureOpenIdOptions
 * passes the db and token authentication properties to the login request as acr_values.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.AspNetCore.Authentication.OAuth.Claims;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Telbezo.Utils.Web;
using Ixletor.Db;
using Ixletor.Db.Services;
using Ixletor.MainApp.Components;
using Ixletor.MainApp.Services;
using Microsoft.Extensions.Logging;
using System.Linq;
using System.Threading.Tasks;


namespace Ixletor.MainApp;

/// <summary>
/// Names shared by sign-in: db and token are the authentication property keys forwarded as
/// acr_values, transdok_v is this app's client id, and AuthenticationScheme names the OpenID
/// Connect handler for the cookie's challenge and for sign-out.
/// </summary>
public static class Constants {
    public const string ParamClientId = "client_id";
    public const string ParamDb = "db";
    public const string ParamToken = "token";
    public const string ClientTransdokV = "transdok_v";

    public static string AuthenticationScheme = "OpenIdConnect";
}

public class Program : ProgramBase {
    public static void Main(string[] args) {
        // Sets de-DE for the thread running Main, so formatting outside requests matches the de-DE
        // request localization configured below.
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        System.Globalization.CultureInfo.CurrentUICulture = new System.Globalization.CultureInfo("de-DE");
        new Program().Run(args);
    }

    public override void ConfigureServices(IServiceCollection services, IConfiguration configuration) {
        base.ConfigureServices(services, configuration);

        string idSrv = configuration.GetValue<string>("IdSrv:Endpoint");
        string transdokSecret = configuration.GetValue<string>("IdSrv:ClientSecrets:transdok_v");
        services.AddAuthentication(options => {
            // Both defaults point at the policy scheme below, which picks the real handler per
            // request, so [Authorize] accepts browser cookies and bearer tokens alike.
            options.DefaultScheme = "SmartScheme";
            options.DefaultChallengeScheme = "SmartScheme";
        })
        // POLICY ( router )
        .AddPolicyScheme("SmartScheme", "Cookie or Bearer", o => {
            // Example: "Authorization: bearer x" matches, because the prefix is compared
            // case-insensitively and includes the space, so it goes to JwtBearer. No header, or
            // "Basic x", goes to the cookie.
            o.ForwardDefaultSelector = ctx => {
                string auth = ctx.Request.Headers.Authorization.FirstOrDefault();
                if (!string.IsNullOrEmpty(auth) &&
                    auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) {
                    return JwtBearerDefaults.AuthenticationScheme;
                }

                return CookieAuthenticationDefaults.AuthenticationScheme;
            };
        })
        .AddCookie(CookieAuthenticationDefaults.AuthenticationScheme, options => {
            // A cookie challenge (no valid cookie) is handed to OpenID Connect, which redirects
            // the browser to the identity server's login.
            options.ForwardChallenge = Constants.AuthenticationScheme;
        })
        .AddOpenIdConnect(Constants.AuthenticationScheme, o => {
            ConfigureOpenIdOptions(Constants.AuthenticationScheme, idSrv, Constants.ClientTransdokV, transdokSecret,
                "/signin-oidc", "/signout-callback-oidc", o);
        })
        .AddJwtBearer(options => {
            options.Authority = idSrv;
            options.TokenValidationParameters = new Microsoft.IdentityModel.Tokens.TokenValidationParameters
            {
                ValidAudience = "r_td", // the transdok resource (s_transdok) of the identity server
                NameClaimType = "name" // 👈 extrage claim-ul name
            };
        })
;
        services.AddAuthorization();

        services.AddRazorComponents()
        .AddInteractiveWebAssemblyComponents();

        services.AddControllers();
        
        // The factory is a singleton and so serves every tenant database. DataContext.GetUow
        // replaces each created context's connection string with the current user's.
        services.AddDbContextFactory<TdContext>(options => options.UseSqlServer("none"), ServiceLifetime.Singleton);
        services.AddHttpContextAccessor();
        // Scoped, so each request gets its own DataContext whose getConn and getUser read that
        // request's user through IHttpContextAccessor.
        services.AddScoped(sp => {
            IHttpContextAccessor http = sp.GetService<IHttpContextAccessor>();
            IConfiguration config = sp.GetService<IConfiguration>();
            IDbContextFactory<TdContext> factory = sp.GetService<IDbContextFactory<TdContext>>();

            // Returns an empty string when there is no authenticated user, no subject, or fewer
            // than three parts. Example: sub "7&srv&td01" gives db_code "td01". If
            // ConnectionStrings:td01 is missing, the result is the "bravizo" string with Initial
            // Catalog=td01.
            Func<Task<string>> getConn = async () => {
                ClaimsPrincipal user = http?.HttpContext?.User;
                if (user?.Identity == null || !user.Identity.IsAuthenticated)
                    return string.Empty;

                // OpenID Connect keeps "sub" because MapInboundClaims is false there. A bearer
                // token's sub can arrive mapped to NameIdentifier, hence the fallback.
                string? nameId = user.Claims.Where(x => x.Type == "sub").Select(x => x.Value).FirstOrDefault();
                if (nameId == null || string.IsNullOrEmpty(nameId)) {
                    nameId = user.Claims.Where(x => x.Type == ClaimTypes.NameIdentifier).Select(x => x.Value).FirstOrDefault();
                }
                if (string.IsNullOrEmpty(nameId))
                    return string.Empty;

                string[] parts = nameId.Split('&', 3);
                if (parts.Length != 3)
                    return string.Empty;

                // The split limit of 3 keeps any later '&' inside the database code: "7&srv&a&b"
                // gives "a&b".
                string db_code = nameId.Split("&", 3)[2];

                string connection = config?.GetConnectionString(db_code) ?? string.Empty;
                if (string.IsNullOrEmpty(connection)) {
                    string baseConnection = config?.GetConnectionString("bravizo") ?? string.Empty;
                    if (!string.IsNullOrEmpty(baseConnection)) {
                        SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(baseConnection) {
                            InitialCatalog = db_code
                        };
                        connection = builder.ConnectionString;
                    }
                }

                return connection;
            };

            // Yields the current request's user, or null when there is no HttpContext.
            Func<Task<ClaimsPrincipal>> getUser = async () => 
                await Task.FromResult(http?.HttpContext?.User);


            return new DataContext(sp, factory, getConn, getUser,
                sp.GetService<ILogger<DataContext>>());
        });

        services.AddScoped<ISettingService, SettingService>();
        services.AddScoped<SeniorService>();
        services.AddScoped<BPersonService>();

        
    }

    public override void ConfigureApplication(WebApplication app, IConfiguration configuration, IServiceProvider services) {
        base.ConfigureApplication(app, configuration, services);

        app.UseRequestLocalization("de-DE");
        
        // Error status codes with no body re-run the pipeline at /not-found in a new DI scope.
        app.UseStatusCodePagesWithReExecute("/not-found", null, createScopeForStatusCodePages: true);
        app.UseRouting();
        app.UseHttpsRedirection();
        // Authentication runs before authorization and antiforgery so that both see the user
        // chosen by SmartScheme.
        app.UseAuthentication();
        app.UseAuthorization();
        app.UseAntiforgery();
        app.MapStaticAssets();
        
        app.MapRazorComponents<Components.App>()
            .AddInteractiveWebAssemblyRenderMode()
            .AddAdditionalAssemblies([typeof(Ixletor.MainApp.Client._Imports).Assembly]);
        app.MapControllers();
    }

    private static void ConfigureOpenIdOptions(string cAuthSchema, string idSrv, string clientId,
        string clientSecret,
        string callbackPath, string signedOutCallbackPath, OpenIdConnectOptions options) {
        options.Authority = idSrv;
        options.ClientId = clientId;
        options.ClientSecret = clientSecret;
        options.CallbackPath = new PathString(callbackPath);
        options.SignedOutCallbackPath = signedOutCallbackPath;
        options.SignInScheme = CookieAuthenticationDefaults.AuthenticationScheme;
        // Authorization code flow with PKCE. The identity server posts the response as a form to
        // /signin-oidc, and the handler then signs the user in on the cookie scheme.
        options.ResponseType = "code";
        options.UsePkce = true;
        options.ResponseMode = "form_post";
        
        // Tokens are kept in the cookie's authentication properties, and claims from the userinfo
        // endpoint are added after the code exchange.
        options.SaveTokens = true;
        options.GetClaimsFromUserInfoEndpoint = true;
        
        options.MapInboundClaims = false; // keep "name" claim type

        options.TokenValidationParameters.NameClaimType =
            "name"; // 👈 tells ASP.NET Core to read name from "name" claim


        // Copies the userinfo JSON key "pvalue" into a claim of that type.
        options.ClaimActions.Add(new JsonKeyClaimAction(jsonKey: "pvalue", claimType: "pvalue", valueType: "pvalue"));

        // Example: properties holding db "td01", token "x" and a redirect URI give acr_values
        // "db:td01 token:x". Keys other than db and token are dropped, and the order follows the
        // property dictionary.
        options.Events.OnRedirectToIdentityProvider = ctx => {
            string[] acrValueKeys = [Constants.ParamDb, Constants.ParamToken];

            string acr = string.Join(" ", ctx.Properties.Items
                .Where(x => acrValueKeys.Contains(x.Key))
                .Select(x => $"{x.Key}:{x.Value}"));

            ctx.ProtocolMessage.AcrValues = acr;

            return Task.CompletedTask;
        };
        // A failed or denied login redirects to "." relative to the current path, and
        // HandleResponse suppresses the handler's default error result.
        options.Events.OnRemoteFailure = static (context) => {
            context.Response.Redirect(".");
            context.HandleResponse();
            return Task.CompletedTask;
        };
        options.Events.OnAccessDenied = static (context) => {
            context.Response.Redirect(".");
            context.HandleResponse();
            return Task.CompletedTask;
        };
    }
}
