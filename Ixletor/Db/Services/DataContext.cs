/*
 * Hands out units of work on the current user's tenant database. Each GetUow creates a new
 * TdContext from the factory and sets its connection string from getConn, which is empty for a
 * signed-out user. The caller owns the returned UnitOfWork, and disposing it disposes the context.
 */
using System.Security.Claims;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace Ixletor.Db.Services;

/// <summary>
/// Opens units of work on the signed-in user's tenant database (connection string from getConn).
/// </summary>
public class DataContext
{
    private readonly IDbContextFactory<TdContext> _factory;
    private readonly Func<Task<string>> _getConn;
    private readonly Func<Task<ClaimsPrincipal>> _getUser;

    public DataContext(IServiceProvider services, IDbContextFactory<TdContext> factory, Func<Task<string>> getConn,
        Func<Task<ClaimsPrincipal>> getUser, ILogger<DataContext> logger)
    {
        _factory = factory;
        _getConn = getConn;
        _getUser = getUser;
    }

    public async Task<UnitOfWork> GetUow()
    {
        TdContext context = await _factory.CreateDbContextAsync();
        // Must come before any query, because the factory builds contexts with the string given at
        // registration; getConn supplies the per-request tenant database.
        context.Database.SetConnectionString(await _getConn());
        return new UnitOfWork(context);
    }

    /// <summary>
    /// Lets services such as SettingService read the same request user that getConn uses.
    /// </summary>
    public Task<ClaimsPrincipal> GetUser() => _getUser();
}
