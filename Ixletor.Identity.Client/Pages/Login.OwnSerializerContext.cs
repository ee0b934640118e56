namespace Ixletor.Identity.Client.Pages
{
    public partial class Login
    {
        [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Ixletor.Identity.Client.Models.LoginResult))]
        [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Fido2NetLib.AssertionOptions))]
        [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Fido2NetLib.AuthenticatorAssertionRawResponse))]
        [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Fido2NetLib.AuthenticatorAttestationRawResponse))]
        [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Fido2NetLib.CredentialCreateOptions))]
        private partial class OwnSerializerContext : global::System.Text.Json.Serialization.JsonSerializerContext
        {
        }
    }
}
