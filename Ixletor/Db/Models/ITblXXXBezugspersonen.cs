/*
 * Exposes a link record's read-only ids and its editable Beziehung and Notiz text.
 */
namespace Ixletor.Db.Models;

public interface ITblXXXBezugspersonen
{
    public int BezugId { get; }
    public int BpersonId { get; }
    public int BezugZuId { get; }

    string? Beziehung { get; set; }
    string? Notiz { get; set; }
}
