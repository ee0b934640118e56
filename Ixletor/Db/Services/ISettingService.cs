/*
 * Async reads and writes of named settings, each addressed by a name plus a tdcEinstellung scope.
 */
using Ixletor.App.Legacy;

namespace Ixletor.Db.Services;

public interface ISettingService
{
    Task<T?> Einstellung<T>(string name, tdcEinstellung type);
    Task SaveEinstellung<T>(string name, tdcEinstellung type, T value, string nameOption);
    Task<BasPar?> EinstellungBasPar(string name, tdcEinstellung type);
}
