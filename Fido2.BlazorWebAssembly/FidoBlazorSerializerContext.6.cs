using Fido2NetLib;

namespace Fido2.BlazorWebAssembly
{
    [System.Text.Json.Serialization.JsonSerializable(typeof(AssertionOptions))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(AuthenticatorAssertionRawResponse))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(AuthenticatorAttestationRawResponse))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(CredentialCreateOptions))]
    public partial class FidoBlazorSerializerContext : System.Text.Json.Serialization.JsonSerializerContext, System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
    }
}
