/*
 * Contracts for dialogs: a handler closes a dialog with a result, and a manager shows content and
 * returns a task yielding the DialogResult.
 */
using Ixletor.Shared.Messages;

namespace Ixletor.MainApp.Client.Components;

public interface IDialogCloseEventHandler
{
    void Close(DialogResult result);
}

public interface IDialogManager
{
    Task<DialogResult> Show(DialogContent dialogContent, DialogResult type = DialogResult.None, bool fullWidth = false,
        string width = "", string height = "", bool noPadding = false);
}
