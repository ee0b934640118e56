/*
 * Holds a user's identity fields and derives one display name from last and first name.
 */
namespace Ixletor.Identity.Services;

public class User
{
    public int Id { get; set; }
    public string Benutzername { get; set; } = string.Empty;
    public string Nachname { get; set; } = string.Empty;
    public string Vorname { get; set; } = string.Empty;
    /// <summary>
    /// Trim drops the joining space when a part is empty, e.g. "Muster" and "" give "Muster".
    /// </summary>
    public string Name => (Nachname + " " + Vorname).Trim();

    public int? TdIdentityId { get; set; }
}
