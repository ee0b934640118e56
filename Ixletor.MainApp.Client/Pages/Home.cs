/*
 * Authorized catch-all page that embeds the facade's FrontendUri in a BlazorFrame iframe and
 * bridges messages between the iframe and the message service. During initialization it installs
 * SendMessage as the service's outgoing sender and subscribes to app location changes. On each
 * location change it first asks the iframe to navigate in place and waits up to one second for a
 * matching navigation event. If that wait fails, it replaces the frame's source instead. Dispose
 * removes the location subscription.
 */
using BlazorFrame;

using BlazorFrame.Models;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;

using System.Collections.Generic;

using Ixletor.MainApp.Client.Services;
using Ixletor.Shared;
using Ixletor.Shared.Messages;

namespace Ixletor.MainApp.Client.Pages;

[Authorize]
[Route("/{*pagePath}")]
public class Home : ComponentBase, IDisposable
{
    /// <summary>
    /// Because this constant is non-empty, EnableAutoResize receives false and the frame keeps this
    /// fixed height.
    /// </summary>
    private const string FrameHeight = "calc(100vh - 4.6rem)";

    [Parameter] public string? PagePath { get; set; }
    [Inject] private IMessageService? MessageService { get; set; }
    [Inject] private IApplicationNavigationFacade? NavigationFacade { get; set; }
    [Inject] private NavigationManager? NavigationManager { get; set; }
    [Inject] private ILogger<Home>? Logger { get; set; }

    /// <summary>
    /// Assigned by the reference capture while the frame renders. It stays null when no https URL
    /// is shown, and then SendMessage returns false.
    /// </summary>
    private BlazorFrame.BlazorFrame? iframeRef;
    /// <summary>
    /// Used as the frame's Src. It changes only during initialization and in the ChangeNavigation
    /// fallback, so in-frame navigation does not reload the iframe.
    /// </summary>
    private string? _pageUrl;
    private string? PageUrl => _pageUrl;
    private string? CurrentIframeUrl { get; set; }

    /// <summary>
    /// Every listed CSP directive allows only 'self'.
    /// </summary>
    private readonly CspOptions cspOptions = new CspOptions()
    {
        ScriptSrc = ["'self'"],
        StyleSrc = ["'self'"],
        ImgSrc = ["'self'"],
        ConnectSrc = ["'self'"],
        FontSrc = ["'self'"],
        FrameSrc = ["'self'"]
    };
    /// <summary>
    /// Passed to BlazorFrame as AllowedOrigins, the origins whose messages it accepts.
    /// </summary>
    readonly List<string> _allowedOrigins = new List<string>()
    {
        "https://localhost:7127",
        "https://login.microsoftonline.com/",
        "https://login.microsoftonline.com/",
        "https://monitor-relay-dev.example",
        "https://monitor-relay-test.example",
        "https://monitor-relay.example"
    };

    protected override async Task OnInitializedAsync()
    {
        // Only the concrete MessageService exposes SendMessageFunc; other implementations get no
        // sender.
        if (MessageService is MessageService messageService)
        {
            messageService.SendMessageFunc = SendMessage;
        }

        // The handler is removed in Dispose so the manager does not keep calling a discarded page.
        if (NavigationManager is not null)
        {
            NavigationManager.LocationChanged += NavigationManagerOnLocationChanged;
        }

        // Without a facade this is empty, and BuildRenderTree then outputs nothing.
        _pageUrl = NavigationFacade?.FrontendUri ?? string.Empty;
        await base.OnInitializedAsync();
    }

    private void NavigationManagerOnLocationChanged(object? sender, LocationChangedEventArgs e)
    {
        ChangeNavigation();
    }

    public void Dispose()
    {
        if (NavigationManager is not null)
        {
            NavigationManager.LocationChanged -= NavigationManagerOnLocationChanged;
        }
    }

    /// <summary>
    /// Created for each in-frame navigation attempt and completed by HandleNavChange.
    /// </summary>
    private TaskCompletionSource<bool>? NavChangeTaskCompletionSource { get; set; }
    private async Task ChangeNavigation()
    {
        if (NavigationFacade is not null)
        {
            // In-place navigation is tried only when the current page and the new target are both
            // https and a message service exists; otherwise the code goes straight to resetting
            // the source.
            if (!string.IsNullOrEmpty(_pageUrl) &&
                PageUrl.StartsWith("https") &&
                MessageService is not null &&
                NavigationFacade.FrontendUri.StartsWith("https"))
            {
                var msgNav = new NavToMsg(NavigationFacade.FrontendUri);
                // Created before the message is sent so that an early navigation event can still
                // complete this attempt.
                NavChangeTaskCompletionSource = new TaskCompletionSource<bool>();
                await MessageService.SendMessageToMainIFrame(msgNav);
                // wait for nav to finish
                try
                {
                    // If the frame reports FrontendUri within one second, this returns without
                    // touching _pageUrl, so the iframe is not reloaded. After one second WaitAsync
                    // throws TimeoutException and the code falls through to the reset.
                    if (await NavChangeTaskCompletionSource.Task.WaitAsync(TimeSpan.FromSeconds(1)))
                    {
                        // we are done return
                        return;
                    }
                }
                catch (TimeoutException)
                {
                    Logger?.LogDebug($"Nav not possible setting source!");
                }
            }
            // Changing Src makes BlazorFrame load the new URI directly.
            _pageUrl = NavigationFacade.FrontendUri;
            StateHasChanged();
        }
    }

    private async Task<bool> SendMessage(object arg)
    {
        if (iframeRef != null)
        {
            // The runtime type name of the message is used as its message type.
            await iframeRef.SendTypedMessageAsync(arg.GetType().Name, arg);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Validated frame messages go to the concrete service; otherwise they are only logged.
    /// </summary>
    private void HandleMessage(IframeMessage message)
    {
        // Message from embeded page!
        if (MessageService is MessageService messageService)
        {
            messageService.ReceiveMessageFromMainIFrame(message);
            return;
        }

        Logger?.LogDebug("Message: {msg}", message.Data);
    }

    private Task HandleViolation(IframeMessage violation)
    {
        Logger?.LogDebug("Security violation: {error}", violation.ValidationError);
        return Task.CompletedTask;
    }

    private void HandleNavChange(NavigationEvent navigationEvent)
    {
        // Forces a full page load of "logout". Execution still continues with the checks below.
        if (navigationEvent.Pathname.Contains("not-logged-in"))
        {
            NavigationManager?.NavigateTo("logout",true);
        }
        if (navigationEvent.Url.StartsWith("https"))
        {
            // Exact string equality, so for example a trailing-slash difference does not complete
            // the wait and the one-second fallback applies.
            if (navigationEvent.Url == NavigationFacade?.FrontendUri)
            {
                NavChangeTaskCompletionSource?.TrySetResult(true);
            }
        }

        CurrentIframeUrl = navigationEvent.Url;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // An https URL gets the frame, any other non-empty value is shown as plain text, and an
        // empty value renders nothing.
        if (!string.IsNullOrEmpty(PageUrl) && PageUrl.StartsWith("https"))
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "height:100%");
            builder.OpenComponent<BlazorFrame.BlazorFrame>(2);
            builder.AddComponentParameter(3, "Src", PageUrl);
            builder.AddComponentParameter(4, "OnValidatedMessage", EventCallback.Factory.Create<IframeMessage>(this, HandleMessage));
            builder.AddComponentParameter(5, "OnSecurityViolation", EventCallback.Factory.Create<IframeMessage>(this, HandleViolation));
            builder.AddComponentParameter(6, "OnNavigation", EventCallback.Factory.Create<NavigationEvent>(this, HandleNavChange));
            builder.AddComponentParameter(7, "EnableNavigationTracking", true);
            builder.AddComponentParameter(8, "CspOptions", cspOptions);
            builder.AddComponentParameter(9, "AllowedOrigins", _allowedOrigins);
            builder.AddComponentParameter(10, "EnableAutoResize", string.IsNullOrWhiteSpace(FrameHeight));
            builder.AddComponentParameter(11, "ResizeOptions", ResizeOptions.Default);
            builder.AddComponentParameter(12, "Height", FrameHeight);
            builder.AddComponentReferenceCapture(13, value => iframeRef = (BlazorFrame.BlazorFrame)value);
            builder.CloseComponent();
            builder.CloseElement();
            return;
        }

        if (!string.IsNullOrEmpty(PageUrl))
        {
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "card-main-view text-center");
            builder.OpenElement(16, "label");
            builder.AddAttribute(17, "class", "text-base");
            builder.AddContent(18, PageUrl);
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
