/*
 * Legacy enums: three short-backed flag sets whose single-bit values can be OR-combined, and
 * tdcEinstellung, the scope ISettingService methods take.
 */
using System;

namespace Ixletor.App.Legacy;

[Flags]
public enum tdcAbwesenheitStatus : short
{
    Aktiv = 1,
}

public enum tdcEinstellung
{
    Allgemein = 1,
    Rechner = 2,
    Benutzer = 3,
    Profil = 4,
    NTUser = 5,
    Filter = 6,
    FilterBenutzer = 7,
    FilterBenutzer2 = 8,
    /// <summary>
    /// Alias for Benutzer, so both names mean 3.
    /// </summary>
    EinstProgUser = Benutzer,
}

[Flags]
public enum tdcPflegerStatus : short
{
    Gesperrt = 1,
    Ausblenden = 2,
}

[Flags]
public enum tdcSeniorStatus : short
{
    Gesperrt = 1,
    Ausblenden = 2,
    IGK = 4,
    FH = 8,
    HKP = 16,
}
