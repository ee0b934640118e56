/*
 * List row with a numeric Id and two optional text columns.
 */
namespace Ixletor.MainApp.Client.Models;
public class ListEntry
{
    public int Id { get; set; }
    public string? Name { get; set; }
    public string? Spalte2 { get; set; }

}
