/*
 * Entity for one log row: a timestamp, a Mandant, a Jahr and Monat pair, and optional result
 * count, validity flag and BerichtTyp.
 */
using System;

namespace Ixletor.Db.Models;

public class TblVodamepLog
{
    public int VodamepLogId { get; set; }

    public DateTime Zeitpunkt { get; set; }

    public string Mandant { get; set; } = null!;

    public int Jahr { get; set; }

    public int Monat { get; set; }

    public int? ErgebnisAnzahl { get; set; }

    public bool? IsValid { get; set; }

    public string? BerichtTyp { get; set; }
}
