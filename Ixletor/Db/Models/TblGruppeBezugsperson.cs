namespace Ixletor.Db.Models;

/// <summary>
/// A group of the address file.
/// </summary>
public class TblGruppeBezugsperson
{
    public int GruppeBpersonId { get; set; }

    public string Bezeichnung { get; set; } = null!;
}
