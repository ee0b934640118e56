using Microsoft.Extensions.Logging;

namespace Telbezo.Identity.Configuration;

/// <summary>
/// The U2F AppID under which the older U2F keys were registered (Fido:AppId); without it the
/// origin (Fido:Origin) or https://{Fido:RpId}, as U2F takes the registering site's origin.
/// </summary>
public class FidoAppIdProvider
{
    public string FidoAppId { get; }

    public FidoAppIdProvider(string? appId, string? rpId, string? origin, ILogger<FidoAppIdProvider>? logger)
    {
        FidoAppId = !string.IsNullOrEmpty(appId) ? appId
            : !string.IsNullOrEmpty(origin) ? origin
            : $"https://{rpId}";
        logger?.LogDebug("FIDO AppID {appId}", FidoAppId);
    }
}
