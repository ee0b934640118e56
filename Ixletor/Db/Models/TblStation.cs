namespace Ixletor.Db.Models;

/// <summary>
/// A station (ward).
/// </summary>
public class TblStation
{
    public string Station { get; set; } = null!;
}
