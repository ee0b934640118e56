/*
 * Hosts a framed page for the cascaded dialog and links it to the concrete MessageService in both
 * directions. On init it registers SendMessage for this dialog. Validated frame messages are
 * handed over together with the dialog, and Dispose unregisters the sender.
 */
using BlazorFrame;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Ixletor.MainApp.Client.Services;

namespace Ixletor.MainApp.Client.Components;

// a framed page shown in a dialog; its messages go to MessageService for that dialog
public class UrlDialogView : ComponentBase, IDisposable
{
    [CascadingParameter] public DialogManagerDialog Dialog { get; set; }
    [Inject] private IMessageService MessageService { get; set; }

    public string Url { get; set; } = string.Empty;
    public string Height { get; set; } = string.Empty;

    private BlazorFrame.BlazorFrame? iframeRef;

    protected override void OnInitialized()
    {
        if (MessageService is MessageService messageService)
        {
            messageService.RegisterDialogSendFunc(Dialog, SendMessage);
        }
    }

    private async Task<bool> SendMessage(object arg)
    {
        // Until the frame reference is captured during rendering there is nothing to send to, so
        // the call reports false.
        if (iframeRef == null) return false;
        // The runtime type name serves as the message type, for example
        // RemoveEntryFromSelectionMsg for an instance of that class.
        await iframeRef.SendTypedMessageAsync(arg.GetType().Name, arg);
        return true;
    }

    private void HandleMessage(IframeMessage message)
    {
        if (MessageService is MessageService messageService)
        {
            messageService.ReceivedMessageFromDialogFrame(message, Dialog);
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // With an empty Url nothing is rendered, so iframeRef stays null and SendMessage keeps
        // returning false; an empty Height falls back to 60vh.
        if (string.IsNullOrEmpty(Url)) return;
        builder.OpenComponent<BlazorFrame.BlazorFrame>(0);
        builder.AddComponentParameter(1, "Src", Url);
        builder.AddComponentParameter(2, "Height", string.IsNullOrEmpty(Height) ? "60vh" : Height);
        builder.AddComponentParameter(3, "OnValidatedMessage", EventCallback.Factory.Create<IframeMessage>(this, HandleMessage));
        builder.AddComponentReferenceCapture(4, value => iframeRef = (BlazorFrame.BlazorFrame)value);
        builder.CloseComponent();
    }

    public void Dispose()
    {
        if (MessageService is MessageService messageService)
        {
            messageService.UnregisterDialogSendFunc(Dialog);
        }
    }
}
