/*
 * Routes messages between the host page and its embedded iframes, the main frame and one per
 * dialog. Incoming messages are parsed from a JSON envelope into typed message objects and raised
 * through one of two events, depending on the frame they came from. Outgoing messages go through
 * send delegates that components assign: SendMessageFunc for the main frame and a registered
 * function per dialog. Sending to a dialog before its function is registered, or after it is
 * unregistered, does nothing.
 */
using BlazorFrame;
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Serialization;
using Ixletor.MainApp.Client.Components;
using Ixletor.Shared.Messages;

namespace Ixletor.MainApp.Client.Services;

public class MessageService : IMessageService
{
    public event EventHandler<object>? OnMessageReceivedFromMainIFrame;
    public event Action<object, DialogManagerDialog>? OnMessageReceivedFromDialogIFrame;

    public Func<object, Task<bool>>? SendMessageFunc { get; set; }
    /// <summary>
    /// One send function per dialog; registering again for the same dialog replaces the earlier
    /// one.
    /// </summary>
    private readonly Dictionary<DialogManagerDialog, Func<object, Task<bool>>> _dialogSendFuncs = new();

    public void RegisterDialogSendFunc(DialogManagerDialog dialog, Func<object, Task<bool>> func)
    {
        _dialogSendFuncs[dialog] = func;
    }

    public void UnregisterDialogSendFunc(DialogManagerDialog dialog)
    {
        _dialogSendFuncs.Remove(dialog);
    }

    public void ReceiveMessageFromMainIFrame(IframeMessage message)
    {
        ParseMessageAndNotify(message, MsgSource.MainIFrame);
    }

    public void ReceivedMessageFromDialogFrame(IframeMessage message, DialogManagerDialog dialog)
    {
        ParseMessageAndNotify(message, MsgSource.DialogIFrame, dialog);
    }

    /// <summary>
    /// Expects Data to be a JSON object with "type" and "data" properties; type is compared with
    /// the message class names and data is deserialized into that class using camelCase property
    /// names. A non-object root or a missing property drops the message silently, invalid JSON
    /// makes JsonDocument.Parse throw to the caller, and an unknown type forwards the raw
    /// IframeMessage instead.
    /// </summary>
    private void ParseMessageAndNotify(IframeMessage message, MsgSource msgSource, DialogManagerDialog? dialog = null)
    {
        using var doc = JsonDocument.Parse(message.Data);
        var root = doc.RootElement;
        if (root.ValueKind != JsonValueKind.Object)
            return;

        if (!root.TryGetProperty("type", out var typeProp))
            return;
        if (!root.TryGetProperty("data", out var dataProp))
            return;

        var options = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase
        };

        object result;
        switch (typeProp.GetString())
        {
            case nameof(ShowTextDialogMsg):
                result = JsonSerializer.Deserialize<ShowTextDialogMsg>(dataProp.GetRawText(), options)!;
                break;
            case nameof(ShowUrlDialogMsg):
                result = JsonSerializer.Deserialize<ShowUrlDialogMsg>(dataProp.GetRawText(), options)!;
                break;
            case nameof(DialogCloseSelfMsg):
                result = JsonSerializer.Deserialize<DialogCloseSelfMsg>(dataProp.GetRawText(), options)!;
                break;
            case nameof(ShowAddrSelectMsg):
                result = JsonSerializer.Deserialize<ShowAddrSelectMsg>(dataProp.GetRawText(), options)!;
                break;
            case nameof(SelectedAddrChangedMsg):
                result = JsonSerializer.Deserialize<SelectedAddrChangedMsg>(dataProp.GetRawText(), options)!;
                break;
            case nameof(ReturnDataMsg):
                result = JsonSerializer.Deserialize<ReturnDataMsg>(dataProp.GetRawText(), options)!;
                break;
            case nameof(ChangeToAddressMsg):
                result = JsonSerializer.Deserialize<ChangeToAddressMsg>(dataProp.GetRawText(), options)!;
                break;
            case nameof(RemoveEntryFromSelectionMsg):
                result = JsonSerializer.Deserialize<RemoveEntryFromSelectionMsg>(dataProp.GetRawText(), options)!;
                break;
            default:
                result = message;
                break;
        }

        // ReturnDataMsg instances are additionally logged in full through the static Serilog
        // logger.
        if (result is ReturnDataMsg rdm)
        {
            Serilog.Log.Information("Got MsgWithReturnData: " + JsonSerializer.Serialize<ReturnDataMsg>(rdm));
        }

        switch (msgSource)
        {
            case MsgSource.MainIFrame:
                OnMessageReceivedFromMainIFrame?.Invoke(this, result);
                break;
            case MsgSource.DialogIFrame:
                // Dialog messages arriving without a dialog reference are not raised.
                if (dialog != null)
                {
                    OnMessageReceivedFromDialogIFrame?.Invoke(result, dialog);
                }
                break;
        }
    }

    /// <summary>
    /// Does nothing when no function is set; the bool the function returns is ignored.
    /// </summary>
    public async Task SendMessageToMainIFrame(object data)
    {
        if (SendMessageFunc != null)
            await SendMessageFunc(data);
    }

    public async Task SendMessageToDialogIFrame(DialogManagerDialog dialog, object data)
    {
        if (_dialogSendFuncs.TryGetValue(dialog, out var func))
            await func(data);
    }

    private enum MsgSource
    {
        Unknown,
        MainIFrame,
        DialogIFrame,
    }
}
