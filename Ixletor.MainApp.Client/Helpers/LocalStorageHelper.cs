/*
 * Binds two static methods to JavaScript functions in the module imported under the name
 * LocalStorage.
 */
using System.Runtime.InteropServices.JavaScript;

namespace Ixletor.MainApp.Client.Helpers;

public partial class LocalStorageHelper
{
    /// <summary>
    /// That module must be loaded, for example with JSHost.ImportAsync, before either method is
    /// called.
    /// </summary>
    [JSImport("setLocalStorageValue", "LocalStorage")]
    public static partial void SetLocalStorage(string key, string value);

    [JSImport("getLocalStorageValue", "LocalStorage")]
    public static partial string GetLocalStorage(string key);
}
