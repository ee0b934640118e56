namespace Ixletor.Db.Models;

/// <summary>
/// Puts an address into a group of the address file.
/// </summary>
public class TblBezugspersonGruppe
{
    public int BpersonId { get; set; }

    public int GruppeBpersonId { get; set; }

    public virtual TblGruppeBezugsperson GruppeBperson { get; set; } = null!;
}
