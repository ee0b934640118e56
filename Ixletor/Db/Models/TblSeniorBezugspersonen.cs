namespace Ixletor.Db.Models;

/// <summary>
/// Relates an address to a client, naming the relationship.
/// </summary>
public class TblSeniorBezugspersonen
{
    public int BezugId { get; set; }

    public int SeniorId { get; set; }

    public int BpersonId { get; set; }

    public string? Beziehung { get; set; }
}
