/*
 * Contract for asynchronously reacting to an updated entity of type T.
 */
namespace Ixletor.Db.Services;

public interface IHandleUpdate<T>
{
    Task HandleUpdate(T entity);
}
