/*
 * Entity for a Zimmer row that belongs to one TblStation. It carries booking and planning flags
 * and the TblSeniorBelegung rows that reference it.
 */
using System.Collections.Generic;

namespace Ixletor.Db.Models;

public class TblZimmer
{
    public string Zimmer { get; set; } = null!;

    public string Station { get; set; } = null!;

    public bool Mehrfachbelegung { get; set; }

    public bool Imaginaer { get; set; }

    public bool? Abrechnung { get; set; }

    public bool PflegePlanung { get; set; }

    public virtual TblStation StationNavigation { get; set; } = null!;

    /// <summary>
    /// Starts as an empty list rather than null on a new instance.
    /// </summary>
    public virtual ICollection<TblSeniorBelegung> TblSeniorBelegungs { get; set; } = new List<TblSeniorBelegung>();
}
