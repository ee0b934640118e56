/*
 * An account in the login list: numeric Id plus a display Name, empty by default.
 */
namespace Ixletor.Identity.Client.Models;

public class Entry
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
}
