/*
 * Wraps a View array that starts empty rather than null.
 */
namespace Ixletor.MainApp.Client.Models;
public class ViewResult
{
    public View[] Views { get; set; } = [];
}
