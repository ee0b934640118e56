/*
 * Flags values, so OkCancel and YesNo combine two buttons.
 */
namespace Ixletor.Shared.Messages;

[Flags]
public enum DialogResult
{
    None = 0,
    Ok = 1,
    Cancel = 2,
    Yes = 4,
    No = 8,
    Close = 16,
    Canceled = 32,
    OkCancel = Ok | Cancel,
    YesNo = Yes | No,
}
