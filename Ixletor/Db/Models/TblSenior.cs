namespace Ixletor.Db.Models;

/// <summary>
/// A client; Status holds tdcSeniorStatus flags.
/// </summary>
public class TblSenior
{
    public int SeniorId { get; set; }

    public string? Nachname { get; set; }

    public string? Vorname { get; set; }

    public short Status { get; set; }

    public virtual ICollection<TblSeniorBelegung> TblSeniorBelegungs { get; set; } = new List<TblSeniorBelegung>();
}
