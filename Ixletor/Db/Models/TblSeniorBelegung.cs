namespace Ixletor.Db.Models;

/// <summary>
/// A client's booking of a room from vonDatum up to bisDatum (open when null).
/// </summary>
public class TblSeniorBelegung
{
    public int BelegungId { get; set; }

    public int SeniorId { get; set; }

    public string Station { get; set; } = null!;

    public string Zimmer { get; set; } = null!;

    public DateTime VonDatum { get; set; }

    public DateTime? BisDatum { get; set; }

    public virtual TblZimmer ZimmerNavigation { get; set; } = null!;
}
