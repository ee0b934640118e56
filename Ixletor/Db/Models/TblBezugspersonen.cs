namespace Ixletor.Db.Models;

/// <summary>
/// An address (contact person) of the address file, related to clients and employees.
/// </summary>
public class TblBezugspersonen
{
    public int BpersonId { get; set; }

    public int BezugsTypId { get; set; }

    public string? Anrede { get; set; }

    public string? Nachname { get; set; }

    public string? Vorname { get; set; }

    public string? Anschrift { get; set; }

    public string? Postleitzahl { get; set; }

    public string? Ort { get; set; }

    public string? Land { get; set; }

    public string? Feld1 { get; set; }

    public string? Feld2 { get; set; }

    /// <summary>
    /// Surname and first name as the lists show them (not stored).
    /// </summary>
    public string Name => $"{Nachname} {Vorname}";

    public virtual ICollection<TblBezugspersonGruppe> TblBezugspersonGruppes { get; set; } = new List<TblBezugspersonGruppe>();

    public virtual ICollection<TblSeniorBezugspersonen> TblSeniorBezugspersonens { get; set; } = new List<TblSeniorBezugspersonen>();
}
