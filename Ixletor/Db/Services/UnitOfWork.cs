using System.Data.Common;
using Microsoft.EntityFrameworkCore;

namespace Ixletor.Db.Services;

/// <summary>
/// One TdContext and its connection; GetTdLock/GetTdLock2 run database work one at a time, the
/// latter on the context's open connection (for Dapper, so one session keeps @@IDENTITY).
/// </summary>
public class UnitOfWork : IDisposable
{
    private readonly SemaphoreSlim _lock = new(1, 1);

    public UnitOfWork(TdContext context)
    {
        Context = context;
    }

    public TdContext Context { get; }

    public async Task<T> GetTdLock<T>(Func<Task<T>> work)
    {
        await _lock.WaitAsync();
        try
        {
            return await work();
        }
        finally
        {
            _lock.Release();
        }
    }

    public Task<T> GetTdLock2<T>(Func<DbConnection, Task<T>> work) => GetTdLock(async () =>
    {
        await Context.Database.OpenConnectionAsync();
        return await work(Context.Database.GetDbConnection());
    });

    public Task Commit() => Context.SaveChangesAsync();

    public void Dispose()
    {
        Context.Dispose();
        _lock.Dispose();
    }
}
