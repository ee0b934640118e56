/*
 * Carries an error message and an optional exception.
 */
namespace Ixletor.MainApp.Client.Models;
public class ApiError
{
    public string Message { get; set; } = string.Empty;
    public Exception? Exception { get; set; }
}
