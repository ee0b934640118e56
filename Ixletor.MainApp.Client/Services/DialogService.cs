/*
 * Forwards dialog requests to a DialogManager component assigned after construction through the
 * property.
 */
using Ixletor.MainApp.Client.Components;
using Ixletor.Shared.Messages;

namespace Ixletor.MainApp.Client.Services;

public class DialogService : IDialogManager
{
    public Components.DialogManager? DialogManager { get; set; }

    public Task<DialogResult> Show(
    DialogContent dialogContent,
    DialogResult type,
    bool fullWidth = false,
    string width = "",
    string height = "",
    bool noPadding = false
    )
    {
        // Without an assigned manager nothing is shown and the call completes at once with
        // Canceled.
        if (DialogManager != null)
        {
            return DialogManager.Show(dialogContent, type, fullWidth, width, height, noPadding: noPadding);
        }
        return Task.FromResult(DialogResult.Canceled);
    }
}
