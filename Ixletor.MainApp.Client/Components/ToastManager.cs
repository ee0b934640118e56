/*
 * Shows transient alerts in a stack at the bottom end of the page. After its first render the
 * component hands itself to the toast service when that service is ToastServiceOwn, so the service
 * holds a reference to it. Each toast is removed after eight seconds or when its close button is
 * clicked, whichever comes first.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Ixletor.MainApp.Client.Services;

namespace Ixletor.MainApp.Client.Components;

public class ToastManager : ComponentBase
{
    public enum ToastType
    {
        Info,
        Warning,
        Error
    }

    private record Toast(ToastType Type, string Message)
    {
        /// <summary>
        /// Id is part of the record's value equality, so two toasts with the same type and text
        /// stay distinct, both for Remove and as render keys.
        /// </summary>
        public Guid Id { get; } = Guid.NewGuid();
    }

    [Inject] private IToastService ToastService { get; set; }

    private readonly List<Toast> _toasts = new();

    protected override void OnAfterRender(bool firstRender)
    {
        if (firstRender && ToastService is ToastServiceOwn service)
        {
            service.ToastManager = this;
        }
    }

    public void ShowToast(ToastType type, string message)
    {
        var toast = new Toast(type, message);
        _toasts.Add(toast);
        InvokeAsync(StateHasChanged);
        // The timer continuation runs outside the renderer, so it re-enters through InvokeAsync.
        // It captures the same toast instance for removal.
        _ = Task.Delay(TimeSpan.FromSeconds(8)).ContinueWith(_ => InvokeAsync(() => Remove(toast)));
    }

    private void Remove(Toast toast)
    {
        // Remove returns false when the close button already removed the toast, so the later timer
        // call skips the re-render.
        if (_toasts.Remove(toast)) StateHasChanged();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "toast toast-end toast-bottom z-110");
        foreach (var toast in _toasts)
        {
            builder.OpenElement(2, "div");
            builder.SetKey(toast.Id);
            builder.AddAttribute(3, "role", "alert");
            builder.AddAttribute(4, "class", toast.Type switch
            {
                ToastType.Error => "alert alert-error",
                ToastType.Warning => "alert alert-warning",
                _ => "alert alert-info"
            });
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", "whitespace-pre-line");
            builder.AddContent(7, toast.Message);
            builder.CloseElement();
            builder.OpenElement(8, "button");
            builder.AddAttribute(9, "type", "button");
            builder.AddAttribute(10, "class", "btn btn-ghost btn-xs");
            builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Remove(toast)));
            builder.AddContent(12, "✕");
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
