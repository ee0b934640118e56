/*
 * A positional record holding one value: the base URL string.
 */
namespace Ixletor.MainApp.Client.Services
{
    public record ApplicationNavigationConfig(string BaseUrl);
}
