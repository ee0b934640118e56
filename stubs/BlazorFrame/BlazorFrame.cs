// Stand-in for the BlazorFrame component library (not served): renders an <iframe>, posts typed messages
// into it, passes the messages it posts on as OnValidatedMessage when their origin is allowed
// (AllowedOrigins or the origin of Src) or as OnSecurityViolation otherwise, and reports its page loads as OnNavigation.
using BlazorFrame.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace BlazorFrame;

public class BlazorFrame : ComponentBase, IAsyncDisposable
{
    [Inject] private IJSRuntime JS { get; set; } = default!;

    [Parameter] public string Src { get; set; } = string.Empty;
    [Parameter] public string Height { get; set; } = "100%";
    [Parameter] public List<string> AllowedOrigins { get; set; } = [];
    [Parameter] public EventCallback<IframeMessage> OnValidatedMessage { get; set; }
    [Parameter] public EventCallback<IframeMessage> OnSecurityViolation { get; set; }
    [Parameter] public EventCallback<NavigationEvent> OnNavigation { get; set; }
    [Parameter] public bool EnableNavigationTracking { get; set; }
    /// <summary>
    /// CspOptions, EnableAutoResize and ResizeOptions are accepted but read nowhere in this stub,
    /// so no CSP is applied and the frame keeps the fixed Height; the BlazorFrame library uses them
    /// to build a content security policy and to resize the frame to its content.
    /// </summary>
    [Parameter] public CspOptions? CspOptions { get; set; }
    [Parameter] public bool EnableAutoResize { get; set; }
    [Parameter] public ResizeOptions? ResizeOptions { get; set; }

    private ElementReference _frame;
    private IJSObjectReference? _module;
    private IJSObjectReference? _channel;
    private DotNetObjectReference<BlazorFrame>? _self;

    private string SrcOrigin => Uri.TryCreate(Src, UriKind.Absolute, out var uri) ? uri.GetLeftPart(UriPartial.Authority) : string.Empty;

    public async Task SendTypedMessageAsync(string type, object data)
    {
        if (_channel != null)
            await _channel.InvokeVoidAsync("send", new { type, data }, SrcOrigin);
    }

    [JSInvokable]
    public Task Receive(string origin, string data)
    {
        var message = new IframeMessage { Origin = origin, Data = data };
        if (origin == SrcOrigin || AllowedOrigins.Any(x => x.TrimEnd('/') == origin))
            return OnValidatedMessage.InvokeAsync(message);
        message.ValidationError = $"Origin '{origin}' is not allowed";
        return OnSecurityViolation.InvokeAsync(message);
    }

    [JSInvokable]
    public Task Navigated(string url)
    {
        if (!EnableNavigationTracking || !Uri.TryCreate(url, UriKind.Absolute, out var uri))
            return Task.CompletedTask;
        return OnNavigation.InvokeAsync(new NavigationEvent { Url = url, Pathname = uri.AbsolutePath });
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender) return;
        _self = DotNetObjectReference.Create(this);
        _module = await JS.InvokeAsync<IJSObjectReference>("import", "./_content/BlazorFrame/blazorFrame.js");
        _channel = await _module.InvokeAsync<IJSObjectReference>("attach", _frame, _self);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "iframe");
        builder.AddAttribute(1, "src", Src);
        builder.AddAttribute(2, "style", $"width:100%;border:0;height:{Height}");
        builder.AddElementReferenceCapture(3, r => _frame = r);
        builder.CloseElement();
    }

    public async ValueTask DisposeAsync()
    {
        try
        {
            if (_channel != null) { await _channel.InvokeVoidAsync("detach"); await _channel.DisposeAsync(); }
            if (_module != null) await _module.DisposeAsync();
        }
        catch (JSDisconnectedException) { }
        _self?.Dispose();
    }
}
