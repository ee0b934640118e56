/*
 * Seeds the OpenIddict store when the host starts, then tidies it. StartAsync creates the database
 * if it is absent and then works in order: it writes scopes built from the connection names,
 * creates or updates the client applications that GetApps yields, and prunes old tokens and
 * authorizations. All steps use services from one async scope. Scopes are matched by name and
 * applications by client id, so every start overwrites them with the current descriptors, and
 * s_db_ scopes whose connection name is gone are deleted.
 */
namespace Ixletor.Identity;

using Microsoft.Extensions.Hosting;
using OpenIddict.Abstractions;
using Services;
using Microsoft.EntityFrameworkCore;
using OpenIddict.EntityFrameworkCore.Models;

public class Worker : IHostedService
{
    private readonly IServiceProvider _serviceProvider;

    public Worker(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    /// <summary>
    /// As a hosted service this runs once during host start; an exception that escapes it stops
    /// startup.
    /// </summary>
    public async Task StartAsync(CancellationToken cancellationToken)
    {
        // The one async scope serves every step, so scoped services such as the DbContext and the
        // OpenIddict managers are shared across them; the finally block disposes the scope even
        // when a step throws.
        var scope = _serviceProvider.CreateAsyncScope();
        try
        {
            var logger = scope.ServiceProvider.GetRequiredService<ILogger<Worker>>();

            var context = scope.ServiceProvider.GetRequiredService<ApplicationDbContext>();
            // EnsureCreatedAsync creates the database and its tables only when the database does
            // not exist yet and leaves an existing schema as it is; it runs first so the stores
            // used by the later steps find their tables.
            await context.Database.EnsureCreatedAsync(cancellationToken);

            // Scopes are written before the applications, whose permissions refer to scope names.
            await PopulateScopes(scope, logger, cancellationToken);

            await PopulateInternalApps(scope, logger, cancellationToken);

            // The two prune steps catch and log their own errors, so unlike the steps above a
            // failed prune does not stop startup.
            await PruneToken(scope, logger, cancellationToken);

            await PruneAuthorization(scope, logger, cancellationToken);
        }
        finally
        {
            await scope.DisposeAsync();
        }
    }

    /// <summary>
    /// Nothing is started that would need stopping.
    /// </summary>
    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;

    // Input as db names from connectionstrings
    private async ValueTask PopulateScopes(IServiceScope scope, ILogger logger, CancellationToken cancellationToken)
    {
        logger.LogDebug("PopulateScopes");

        // csProvider is enumerated as name and connection-string pairs and is also used for key
        // lookups; its names drive every s_db_ scope and r_db_ resource.
        var scopeManager = scope.ServiceProvider.GetRequiredService<IOpenIddictScopeManager>();
        var csProvider = scope.ServiceProvider.GetRequiredService<ConnectionStringProvider>();

        // PopulateOneScopeAndResource
        async Task PopulateOneScopeAndResource(OpenIddictScopeDescriptor scopeDescriptor)
        {
            // Prüfen, ob Scope existiert
            if (string.IsNullOrEmpty(scopeDescriptor.Name))
            {
                // A descriptor without a name is skipped, because scopes are looked up by name.
                return;
            }

            // Create-or-update by name makes the step repeatable: on later starts an existing
            // scope is overwritten with the current descriptor.
            var existingScope = await scopeManager.FindByNameAsync(scopeDescriptor.Name, cancellationToken);
            if (existingScope is null)
            {
                await scopeManager.CreateAsync(scopeDescriptor, cancellationToken);
            }
            else
            {
                await scopeManager.UpdateAsync(existingScope, scopeDescriptor, cancellationToken);
            }
        }

        // One per db
        foreach (var csProviderEnum in csProvider)
        {
            // Not for inventory
            if (csProviderEnum.Key == "td13identity")
            {
                // The td13identity connection gets no scope of its own and adds no resource to
                // s_brabevio.
                continue;
            }
            // Example: a connection named sales yields scope s_db_sales carrying resource
            // r_db_sales.
            var desc = new OpenIddictScopeDescriptor
            {
                Name = "s_db_" + csProviderEnum.Key,
                Resources = { "r_db_" + csProviderEnum.Key }
            };
            await PopulateOneScopeAndResource(desc);
        }

        // The aggregated scope
        var scopeBrabevioDescriptor = new OpenIddictScopeDescriptor
        {
            Name = "s_brabevio"
        };
        // s_brabevio gathers the r_db_ resource of every connection except td13identity, so this
        // one scope carries all of those resources.
        foreach (var csProviderEnum in csProvider)
        {
            // Not for inventory
            if (csProviderEnum.Key == "td13identity")
            {
                continue;
            }
            scopeBrabevioDescriptor.Resources.Add("r_db_" + csProviderEnum.Key);
        }
        await PopulateOneScopeAndResource(scopeBrabevioDescriptor);

        // The transdok scope
        var scopeTransdokDescriptor = new OpenIddictScopeDescriptor
        {
            Name = "s_transdok",
            Resources = { "r_td" }
        };
        // s_transdok carries the single resource r_td; the only client permitted to request it is
        // td13c.
        await PopulateOneScopeAndResource(scopeTransdokDescriptor);

        // Dispose unused scopes
        var scopesInDb = await scopeManager.ListAsync(null, null, cancellationToken).ToListAsync(cancellationToken);
        // OpenIddict 6.1 : scopesInDb is IList<object> not conform with the doc on
        // https://documentation.openiddict.com/guides/getting-started.html#registering-the-openiddict-stores
        // Okay for OpenIddict 5.0 : scopesInDb is IAsyncEnumerable<OpenIddictEntityFrameworkCoreScope<string>
        var scopesDbEnum = scopesInDb.OfType<OpenIddictEntityFrameworkCoreScope>();

        // Only names starting with s_db qualify, and only when the remainder after s_db_ is no
        // longer a connection name; s_brabevio, s_transdok and other names stay. Example: with
        // connections sales and hr, a stored s_db_legacy is deleted while s_db_sales stays.
        var scopesToDelete = scopesDbEnum.Where(x =>
            !string.IsNullOrEmpty(x.Name) && x.Name.StartsWith("s_db") && !csProvider.ContainsKey((x.Name ?? string.Empty).Replace("s_db_", ""))).ToArray();

        // Deletion runs after all creates and updates, over a list already read, so the store is
        // not changed while it is being enumerated.
        foreach (var todel in scopesToDelete)
        {
            await scopeManager.DeleteAsync(todel, cancellationToken);
        }
    }

    /// <summary>
    /// Yields the client descriptors lazily and in a fixed order; PopulateInternalApps writes each
    /// one as it is produced, so a later descriptor with the same client id updates the application
    /// an earlier one wrote.
    /// </summary>
    private IEnumerable<OpenIddictApplicationDescriptor> GetApps(IConfiguration configuration, ConnectionStringProvider connectionStringsProvider)
    {
        // Applied to every descriptor before it is yielded. It fills the secret and the redirect
        // URIs from the configuration section Clients:<ClientId>, using whatever client id the
        // descriptor has at that moment.
        var modificationForAll = (OpenIddictApplicationDescriptor d) =>
        {
            // This overwrites any secret set in the initializer, with null when the key is absent;
            // configuration keys ignore case, so Clients:transdok_v:secret below reads the same
            // value that is set here.
            d.ClientSecret = configuration.GetValue<string?>($"Clients:{d.ClientId}:Secret");

            var redirectUris = configuration.GetValue<string?>($"Clients:{d.ClientId}:RedirectUris");
            if (!string.IsNullOrEmpty(redirectUris))
            {
                // Example: two comma-separated URLs add two redirect URIs; an entry that is not an
                // absolute URI makes new Uri throw, which aborts the seeding and with it host
                // start.
                foreach (var theUri in redirectUris.Split(','))
                {
                    d.RedirectUris.Add(new Uri(theUri));
                }
            }

            var postLogouts = configuration.GetValue<string?>($"Clients:{d.ClientId}:PostLogoutRedirectUris");
            if (!string.IsNullOrEmpty(postLogouts))
            {
                foreach (var postLogout in postLogouts.Split(','))
                {
                    d.PostLogoutRedirectUris.Add(new Uri(postLogout));
                }
            }

            return d;
        };

        // td13c is public, so PopulateInternalApps does not require a secret for it, and it must
        // use PKCE; it is the only client granted s_transdok.
        yield return modificationForAll(new()
        {
            // Transdok
            ClientId = "td13c",
            ApplicationType = OpenIddictConstants.ApplicationTypes.Web,
            ConsentType = OpenIddictConstants.ConsentTypes.Implicit,
            DisplayName = "Transdok",
            ClientType = OpenIddictConstants.ClientTypes.Public,
            Permissions =
            {
                "ept:authorization",
                "ept:end_session",
                "ept:token",
                OpenIddictConstants.Permissions.GrantTypes.AuthorizationCode,
                OpenIddictConstants.Permissions.GrantTypes.RefreshToken,
                OpenIddictConstants.Permissions.ResponseTypes.Code,
                OpenIddictConstants.Permissions.Prefixes.Scope + OpenIddictConstants.Scopes.Profile,
                OpenIddictConstants.Permissions.Prefixes.Scope +"s_transdok"
            },
            Requirements =
            {
                OpenIddictConstants.Requirements.Features.ProofKeyForCodeExchange
            }
        });

        // transdok_v and tdtoken_v are confidential, so they are skipped with a warning when
        // Clients:<id>:Secret is empty; besides code flow and refresh tokens, both get only the
        // profile scope.
        yield return modificationForAll(new()
        {
            // TransdokV
            ClientId = "transdok_v",
            ApplicationType = OpenIddictConstants.ApplicationTypes.Web,
            ClientSecret = configuration.GetValue<string?>("Clients:transdok_v:secret"),
            ConsentType = OpenIddictConstants.ConsentTypes.Implicit,
            DisplayName = "Transdok Verwaltung",
            ClientType = OpenIddictConstants.ClientTypes.Confidential,
            Permissions =
            {
                "ept:authorization",
                "ept:end_session",
                "ept:token",
                OpenIddictConstants.Permissions.GrantTypes.AuthorizationCode,
                OpenIddictConstants.Permissions.GrantTypes.RefreshToken,
                OpenIddictConstants.Permissions.ResponseTypes.Code,
                OpenIddictConstants.Permissions.Prefixes.Scope + OpenIddictConstants.Scopes.Profile
            },
            Requirements =
            {
                OpenIddictConstants.Requirements.Features.ProofKeyForCodeExchange
            }
        });

        yield return modificationForAll(new()
        {
            // TransdokV
            ClientId = "tdtoken_v",
            ApplicationType = OpenIddictConstants.ApplicationTypes.Web,
            ClientSecret = configuration.GetValue<string?>("Clients:tdtoken_v:secret"),
            ConsentType = OpenIddictConstants.ConsentTypes.Implicit,
            DisplayName = "Transdok Verwaltung - Token",
            ClientType = OpenIddictConstants.ClientTypes.Confidential,
            Permissions =
            {
                "ept:authorization",
                "ept:end_session",
                "ept:token",
                OpenIddictConstants.Permissions.GrantTypes.AuthorizationCode,
                OpenIddictConstants.Permissions.GrantTypes.RefreshToken,
                OpenIddictConstants.Permissions.ResponseTypes.Code,
                OpenIddictConstants.Permissions.Prefixes.Scope + OpenIddictConstants.Scopes.Profile
            },
            Requirements =
            {
                OpenIddictConstants.Requirements.Features.ProofKeyForCodeExchange
            }
        });

        // The brabevio swagger client: For database and user info services.
        var swaggerDescriptor = new OpenIddictApplicationDescriptor
        {
            ClientId = "c_brabevio_swagger",
            DisplayName = "Brabevio Swagger",
            ApplicationType = OpenIddictConstants.ApplicationTypes.Web,
            ConsentType = OpenIddictConstants.ConsentTypes.Implicit,
            ClientType = OpenIddictConstants.ClientTypes.Confidential,
            Permissions =
            {
                // ept authorization is still needed for the authorization to finish
                OpenIddictConstants.Permissions.Endpoints.Authorization,
                OpenIddictConstants.Permissions.Endpoints.EndSession,
                OpenIddictConstants.Permissions.Endpoints.Token,
                OpenIddictConstants.Permissions.GrantTypes.AuthorizationCode,
                OpenIddictConstants.Permissions.ResponseTypes.Code,
                OpenIddictConstants.Permissions.Prefixes.Scope + OpenIddictConstants.Scopes.Profile,
                OpenIddictConstants.Permissions.Prefixes.Scope + "s_brabevio"
            },
            Requirements =
            {
                OpenIddictConstants.Requirements.Features.ProofKeyForCodeExchange
            }
        };
        // for each db
        foreach (var dbName in connectionStringsProvider.Keys)
        {
            swaggerDescriptor.Permissions.Add(OpenIddictConstants.Permissions.Prefixes.Scope + "s_db_" + dbName);
        }
        // This first c_brabevio_swagger descriptor allows the code flow with s_brabevio, profile
        // and one s_db_ scope for each connection name.
        yield return modificationForAll(swaggerDescriptor);

        {
            // This descriptor has the same client id as the one above. It takes in all of that
            // one's permissions and requirements and adds client credentials, introspection,
            // revocation and refresh tokens. The stored c_brabevio_swagger is then updated with
            // this combined set.
            var swaggerClientCredentialsDescriptor = new OpenIddictApplicationDescriptor
            {
                ClientId = "c_brabevio_swagger",
                ClientType = OpenIddictConstants.ClientTypes.Confidential,
                Permissions =
                {
                    OpenIddictConstants.Permissions.Endpoints.Token,
                    OpenIddictConstants.Permissions.Endpoints.Introspection,
                    OpenIddictConstants.Permissions.Endpoints.Revocation,
                    OpenIddictConstants.Permissions.GrantTypes.ClientCredentials,
                    OpenIddictConstants.Permissions.GrantTypes.RefreshToken,
                    OpenIddictConstants.Permissions.Prefixes.Scope + "s_brabevio",  // scope for the resources of all other scopes (db and user resource)
                }
            };
            // for each db
            foreach (var dbName in connectionStringsProvider.Keys)
            {
                swaggerClientCredentialsDescriptor.Permissions.Add(OpenIddictConstants.Permissions.Prefixes.Scope + "s_db_" + dbName);
            }
            // same client as the swagger descriptor: it keeps that one's code flow, name and type
            swaggerClientCredentialsDescriptor.Permissions.UnionWith(swaggerDescriptor.Permissions);
            swaggerClientCredentialsDescriptor.Requirements.UnionWith(swaggerDescriptor.Requirements);
            swaggerClientCredentialsDescriptor.DisplayName = swaggerDescriptor.DisplayName;
            swaggerClientCredentialsDescriptor.ApplicationType = swaggerDescriptor.ApplicationType;
            swaggerClientCredentialsDescriptor.ConsentType = swaggerDescriptor.ConsentType;
            yield return modificationForAll(swaggerClientCredentialsDescriptor);

            foreach (var dbName in connectionStringsProvider.Keys)
            {
                // modificationForAll runs while the client id is still c_brabevio_swagger, so each
                // per-database client gets that client's secret and redirect URIs; the id is
                // renamed only afterwards.
                var dbDescriptor = modificationForAll(new()
                {
                    ClientType = OpenIddictConstants.ClientTypes.Confidential,
                    ClientId = "c_brabevio_swagger",
                    Permissions =
                    {
                        OpenIddictConstants.Permissions.Endpoints.Token,
                        OpenIddictConstants.Permissions.Endpoints.Introspection,
                        OpenIddictConstants.Permissions.Endpoints.Revocation,
                        OpenIddictConstants.Permissions.GrantTypes.ClientCredentials,
                        OpenIddictConstants.Permissions.GrantTypes.RefreshToken,
                        OpenIddictConstants.Permissions.Prefixes.Scope + "s_db_" + dbName,
                    }
                });
                // Example: a connection named sales gives client c_brabevio_swagger_sales, whose
                // only scope is s_db_sales.
                dbDescriptor.ClientId = "c_brabevio_swagger_" + dbName;
                yield return dbDescriptor;
            }
        }

        // c_brabevio_id is a public native client with systematic consent that may request
        // profile, email, s_brabevio and every s_db_ scope; its refresh-token lifetime setting is
        // 10 days, written in the invariant "c" format as 10.00:00:00.
        var brabevioIdDescriptor = new OpenIddictApplicationDescriptor
        {
            ClientId = "c_brabevio_id",
            ApplicationType = OpenIddictConstants.ApplicationTypes.Native,
            ConsentType = OpenIddictConstants.ConsentTypes.Systematic,
            ClientType = OpenIddictConstants.ClientTypes.Public,
            Permissions =
                {
                    OpenIddictConstants.Permissions.Endpoints.Authorization,
                    OpenIddictConstants.Permissions.Endpoints.EndSession,
                    OpenIddictConstants.Permissions.Endpoints.Token,
                    OpenIddictConstants.Permissions.GrantTypes.AuthorizationCode,
                    OpenIddictConstants.Permissions.GrantTypes.RefreshToken,
                    OpenIddictConstants.Permissions.ResponseTypes.Code,
                    OpenIddictConstants.Permissions.Prefixes.Scope + OpenIddictConstants.Scopes.Profile,
                    OpenIddictConstants.Permissions.Prefixes.Scope + OpenIddictConstants.Scopes.Email,
                    OpenIddictConstants.Permissions.Prefixes.Scope + "s_brabevio"
                },
            Requirements =
                {
                    OpenIddictConstants.Requirements.Features.ProofKeyForCodeExchange
                },
            Settings =
            {
                [OpenIddictConstants.Settings.TokenLifetimes.RefreshToken] = TimeSpan.FromDays(10).ToString("c", System.Globalization.CultureInfo.InvariantCulture),
            }
        };
        // for each db
        foreach (var dbName in connectionStringsProvider.Keys)
        {
            brabevioIdDescriptor.Permissions.Add(OpenIddictConstants.Permissions.Prefixes.Scope + "s_db_" + dbName);
        }
        yield return modificationForAll(brabevioIdDescriptor);

        // pridato is public, uses the code flow with PKCE and gets profile plus every s_db_ scope
        // but not s_brabevio; it has no refresh-token grant.
        var pridaToDescriptor = new OpenIddictApplicationDescriptor
        {
            // Pflege HERO
            ClientId = "pridato",
            ApplicationType = OpenIddictConstants.ApplicationTypes.Web,
            ConsentType = OpenIddictConstants.ConsentTypes.Implicit,
            DisplayName = "Pflege Hero",
            ClientType = OpenIddictConstants.ClientTypes.Public,
            Permissions =
            {
                // ept authorization is still needed for the authorization to finish
                OpenIddictConstants.Permissions.Endpoints.Authorization,
                OpenIddictConstants.Permissions.Endpoints.EndSession,
                OpenIddictConstants.Permissions.Endpoints.Token,
                OpenIddictConstants.Permissions.GrantTypes.AuthorizationCode,
                OpenIddictConstants.Permissions.ResponseTypes.Code,
                OpenIddictConstants.Permissions.Prefixes.Scope + OpenIddictConstants.Scopes.Profile,
            },
            Requirements =
            {
                OpenIddictConstants.Requirements.Features.ProofKeyForCodeExchange
            }
        };
        // for each db
        foreach (var dbName in connectionStringsProvider.Keys)
        {
            pridaToDescriptor.Permissions.Add(OpenIddictConstants.Permissions.Prefixes.Scope + "s_db_" + dbName);
        }
        yield return modificationForAll(pridaToDescriptor);
    }

    /// <summary>
    /// Writes the GetApps descriptors by client id; fetching each descriptor runs the iterator up
    /// to its next yield, so configuration is read as the loop advances.
    /// </summary>
    private async ValueTask PopulateInternalApps(IServiceScope scopeService, ILogger logger, CancellationToken cancellationToken)
    {
        logger.LogDebug("PopulateInternalApps");

        // Also internal apps...Seed those as well
        var appManager = scopeService.ServiceProvider.GetRequiredService<IOpenIddictApplicationManager>();
        var configuration = scopeService.ServiceProvider.GetRequiredService<IConfiguration>();
        var connectionStringsProvider = scopeService.ServiceProvider.GetRequiredService<ConnectionStringProvider>();

        foreach (var appDescriptor in GetApps(configuration, connectionStringsProvider))
        {
            // A descriptor without a client id cannot be looked up and is skipped.
            if (string.IsNullOrEmpty(appDescriptor.ClientId))
            {
                continue;
            }

            // A confidential client without a secret is neither created nor updated, so an
            // application already stored keeps its state; for the per-database clients the secret
            // comes from Clients:c_brabevio_swagger:Secret.
            if (appDescriptor.ClientType == OpenIddictConstants.ClientTypes.Confidential && string.IsNullOrEmpty(appDescriptor.ClientSecret))
            {
                logger?.LogWarning("Missing clientSecret for {name}", appDescriptor.ClientId);
                continue;
            }

            // The lookup by client id makes seeding repeatable across starts, and within one run a
            // second descriptor with the same id, as with c_brabevio_swagger, updates the
            // application the first one created.
            var existingApp = await appManager.FindByClientIdAsync(appDescriptor.ClientId, cancellationToken);
            if (existingApp is null)
            {
                await appManager.CreateAsync(appDescriptor, cancellationToken);
            }
            else
            {
                await appManager.UpdateAsync(existingApp, appDescriptor, cancellationToken);
            }
        }
    }

    private async ValueTask PruneToken(IServiceScope serviceScope, ILogger logger, CancellationToken cancellationToken)
    {
        logger.LogDebug("PruneToken");

        var tokenManager = serviceScope.ServiceProvider.GetRequiredService<IOpenIddictTokenManager>();
        // PruneAsync gets a cut-off 14 days before the current UTC time; entries newer than that
        // are left alone.
        DateTimeOffset limit = DateTimeOffset.UtcNow - TimeSpan.FromDays(14);

        try
        {
            await tokenManager.PruneAsync(limit, cancellationToken);
        }
        catch(Exception e)
        {
            // The error is logged and not rethrown, so the seeding that already ran stands and
            // host startup continues.
            logger.LogError(e, "PruneToken");
        }
    }

    /// <summary>
    /// Attention, we do not allow multiple authorizations with the same principal
    /// and the same token (needed for the systematic legacy tokens, web tokens
    /// are not invalidated in this process and can be reused indefinitely until expiration)
    ///
    /// This might be changed in the future
    /// </summary>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    private async ValueTask PruneAuthorization(IServiceScope serviceScope, ILogger logger, CancellationToken cancellationToken)
    {
        logger.LogDebug("PruneAuthorization");

        var authorizationManager = serviceScope.ServiceProvider.GetRequiredService<IOpenIddictAuthorizationManager>();
        // Same 14-day cut-off as for tokens, read from the clock again; a failure here is also
        // logged and swallowed.
        DateTimeOffset limit = DateTimeOffset.UtcNow - TimeSpan.FromDays(14);

        try
        {
            await authorizationManager.PruneAsync(limit, cancellationToken);
        }
        catch (Exception e)
        {
            logger.LogError(e, "PruneAuthorization");
        }
    }
}
