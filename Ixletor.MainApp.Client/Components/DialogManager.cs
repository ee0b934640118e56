/*
 * Blazor component that hosts the open dialogs as a list. On first render it gives DialogService a
 * reference to itself and subscribes to iframe messages that ask for text or URL dialogs, or for a
 * dialog to close itself. Show turns the content into a render fragment, adds an entry, re-renders
 * and waits on the entry's TaskCompletionSource. It then removes the entry and, if an external id
 * was given, sends the result back to the requesting dialog's iframe or to the main iframe.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.WebUtilities;
using Ixletor.MainApp.Client.Services;
using Ixletor.Shared.Messages;

namespace Ixletor.MainApp.Client.Components
{
    public class DialogManager : ComponentBase
    {
        [Inject]
        private IDialogManager DialogService { get; set; }
        [Parameter]
        public RenderFragment? DialogContent { get; set; }

        [Inject] public IMessageService MessageService { get; set; }

        protected override void OnAfterRender(bool firstRender)
        {
            if (firstRender)
            {
                // The back-reference is set only when the injected service is the concrete
                // DialogService.
                if (DialogService is DialogService service)
                {
                    service.DialogManager = this;
                }

                // Subscribing only on the first render attaches each handler once for this
                // instance.
                MessageService.OnMessageReceivedFromMainIFrame +=
                    MessageServiceOnOnMessageReceivedFromMainIFrame;
                MessageService.OnMessageReceivedFromDialogIFrame +=
                    MessageServiceOnOnMessageReceivedFromDialogIFrame;
            }

            base.OnAfterRender(firstRender);
        }

        /// <summary>
        /// The sending dialog becomes the source of any nested dialog, so the nested dialog's
        /// result is routed back to that dialog's iframe.
        /// </summary>
        void MessageServiceOnOnMessageReceivedFromDialogIFrame(object message,
            DialogManagerDialog dialog)
        {
            switch (message)
            {
                case DialogCloseSelfMsg msg:
                    dialog.Close(msg.Result);
                    break;
                case ShowTextDialogMsg m:
                    OpenTextDialog(m, dialog);
                    break;
                case ShowUrlDialogMsg m:
                    OpenUrlDialog(m, dialog);
                    break;
            }
        }

        void MessageServiceOnOnMessageReceivedFromMainIFrame(object? sender, object message)
        {
            switch (message)
            {
                case ShowTextDialogMsg m:
                    OpenTextDialog(m);
                    break;
                case ShowUrlDialogMsg m:
                    OpenUrlDialog(m);
                    break;
            }
        }

        private void OpenTextDialog(ShowTextDialogMsg msg, DialogManagerDialog source = null)
        {
            // Show is not awaited, so the handler returns at once. msg.DialogId becomes extId, so
            // the result reaches the requester as a DialogResultMsg.
            _ = Show(new DialogTextContent(msg.Text), msg.ResultOptions, width: msg.Width ?? "",
                height: msg.Height ?? "", extId: msg.DialogId,
                sourceDialog: source);
        }

        private void OpenUrlDialog(ShowUrlDialogMsg msg,
            DialogManagerDialog source = null)
        {
            // Outer height: with no DialogHeight and NoPadding set, a capped viewport height is
            // used. Otherwise it is DialogHeight, or empty if that is null.
            var defaultHeight = string.IsNullOrWhiteSpace(msg.DialogHeight) && msg.DialogNoPadding
                ? "min(calc(100dvh - 2rem), 600px)"
                : msg.DialogHeight ?? "";
            var content = new DialogComponentContent<UrlDialogView>
            {
                Configuration = v =>
                {
                    // The dialog id goes into the query string. For example, "/page" becomes
                    // "/page?DialogId=<guid>".
                    v.Url =
                        QueryHelpers.AddQueryString(msg.DialogUrl, "DialogId",
                            msg.DialogId.ToString());
                    // Inner view height. For example, DialogHeight "500px" gives "min(500px,
                    // 100dvh - 2rem)" with NoPadding, "calc(500px - 2.75rem)" when ResultOptions
                    // is None, and "calc(500px - 8rem)" otherwise.
                    v.Height = string.IsNullOrWhiteSpace(msg.DialogHeight)
                        ? msg.DialogNoPadding ? "min(calc(100dvh - 2rem),600px)" : ""
                        : msg.DialogNoPadding ? "min(" + msg.DialogHeight + ", 100dvh - 2rem)" :
                        msg.ResultOptions == DialogResult.None
                            ? "calc(" + msg.DialogHeight + " - 2.75rem)"
                            : "calc(" + msg.DialogHeight + " - 8rem)";
                }
            };
            _ = Show(content, msg.ResultOptions, width: msg.DialogWidth ?? "",
                height: defaultHeight,
                extId: msg.DialogId, noPadding: msg.DialogNoPadding, sourceDialog: source);
        }

        private string Name = "Dialog";
        public List<Dialog> Dialogs = new List<Dialog>();

        public class Dialog
        {
            public RenderFragment Content { get; set; }
            public TaskCompletionSource<DialogResult> Closed { get; set; }
            public DialogResult Type { get; set; }
            public Guid? ExtId { get; set; }
            public bool FullWidth { get; set; }

            public bool NoPadding { get; set; }

            public DialogManagerDialog SourceDialog { get; set; }

            public string Width { get; set; } = "";

            public string Height { get; set; } = "";
        }

        public async Task<DialogResult> Show(DialogContent dialogContent,
            DialogResult type,
            bool fullWidth = false,
            string width = "",
            string height = "",
            Guid? extId = null,
            bool noPadding = false,
            DialogManagerDialog? sourceDialog = null)
        {
            // Text renders as a label. A DialogComponentContent<T> renders component T. Any other
            // content, or null, yields no fragment, and the method returns DialogResult.None
            // without showing anything.
            RenderFragment? content = dialogContent switch
            {
                DialogTextContent text => builder =>
                {
                    builder.OpenElement(0, "label");
                    builder.AddContent(1, text.Content);
                    builder.CloseElement();
                },
                not null when dialogContent.GetType().IsGenericType
                              && dialogContent.GetType().GetGenericTypeDefinition()
                              == typeof(DialogComponentContent<>) =>
                (builder =>
                {
                    var typ = dialogContent.GetType().GetGenericArguments()[0];
                    builder.OpenComponent(0, typ);
                    // Capturing the instance assigns Content, which runs AfterSetContent and so
                    // applies Configuration to the live component.
                    builder.AddComponentReferenceCapture(0, r => dialogContent.Content = r);
                    builder.CloseComponent();
                }),
                _ => null
            };

            if (content is null)
            {
                return DialogResult.None;
            }

            Name = "Ich wurde geändert";
            var dialog = new Dialog()
            {
                Closed = new TaskCompletionSource<DialogResult>(),
                Content = content,
                Type = type,
                FullWidth = fullWidth,
                NoPadding = noPadding,
                Width = width,
                Height = height,
                ExtId = extId,
                SourceDialog = sourceDialog
            };

            Dialogs.Add(dialog);
            StateHasChanged();

            // Suspends until Closed is completed with a result. The entry stays in Dialogs, and is
            // rendered, until then.
            var result = await dialog.Closed.Task;
            Dialogs.Remove(dialog);
            StateHasChanged();

            // Only dialogs opened with an external id report their result by message.
            if (dialog.ExtId.HasValue)
            {
                var dm = new DialogResultMsg(dialog.ExtId.Value, result);
                if (dialog.SourceDialog is not null)
                {
                    await MessageService.SendMessageToDialogIFrame(dialog.SourceDialog, dm);
                }
                else
                {
                    await MessageService.SendMessageToMainIFrame(dm);
                }
            }

            return result;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Dialogs.Count > 0)
            {
                // Dialogs render in list order, so a dialog added later comes after the ones
                // already open.
                foreach (var item in Dialogs)
                {
                    builder.OpenComponent<DialogManagerDialog>(0);
                    builder.AddComponentParameter(1, "dialog", item);
                    builder.CloseComponent();
                }
            }
        }
    }
}
