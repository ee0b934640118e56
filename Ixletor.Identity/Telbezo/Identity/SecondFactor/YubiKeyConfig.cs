namespace Telbezo.Identity.SecondFactor;

// Settings of the Yubico OTP validation service (section "Yubikey").
public class YubiKeyConfig
{
    public string ClientId { get; set; } = string.Empty;

    // base64 API key of the client
    public string Key { get; set; } = string.Empty;

    // verify endpoint (protocol 2.0)
    public string Url { get; set; } = "http://127.0.0.1:14331/wsapi/2.0/verify";
}
