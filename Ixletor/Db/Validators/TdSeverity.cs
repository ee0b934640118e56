namespace Ixletor.Db.Validators;

/// <summary>
/// Severity tier of a validation finding.
/// </summary>
public enum TdSeverity
{
    /// <summary>
    /// Lower value means more severe, so ordering by value lists errors first.
    /// </summary>
    Error = 0,
    Warning = 1,
    Info = 2,
}
