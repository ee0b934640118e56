/*
 * Holds the string identifiers for resources, scopes, parameter names and clients as compile-time
 * constants, so every use embeds the same literal; changing a value means rebuilding any assembly
 * that references it.
 */
namespace Ixletor.Identity;

public class Constants
{
    public const string ResourceDb = "r_db";
    public const string ResourceTelbezo = "r_td";

    public const string ScopeDb = "s_db";
    public const string ScopeBrabevio = "s_brabevio";
    public const string ScopeTelbezo = "s_telbezo";

    public const string ParamClientId = "client_id";
    public const string ParamDb = "db";
    public const string ParamServer = "server";
    public const string ParamToken = "token";

    public const string Client_tdtoken_v = "tdtoken_v";
    public const string Client_td13 = "td13c";
    /// <summary>
    /// These two constants hold the same value, so code checking either name matches the same
    /// client.
    /// </summary>
    public const string Client_brabevio = "c_brabevio_swagger";
    public const string Client_brabevio_swagger = "c_brabevio_swagger";
    public const string Client_telbezo_v = "telbezo_v";
    public const string Client_brabevio_id = "c_brabevio_id";
    public const string Client_pridato = "pridato";
}
