using Blazored.LocalStorage;
using Fido2NetLib;
using Microsoft.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.JSInterop;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using Ixletor.Identity.Client.Services;

namespace Ixletor.Identity.Client.Pages
{
    public partial class Login
    {
        [System.Text.Json.Serialization.JsonSerializable(typeof(Models.LoginResult))]
        [System.Text.Json.Serialization.JsonSerializable(typeof(Fido2NetLib.AssertionOptions))]
        [System.Text.Json.Serialization.JsonSerializable(typeof(Fido2NetLib.AuthenticatorAttestationRawResponse))]
        [System.Text.Json.Serialization.JsonSerializable(typeof(Fido2NetLib.CredentialCreateOptions))]
        [System.Text.Json.Serialization.JsonSerializable(typeof(Fido2NetLib.AuthenticatorAssertionRawResponse))]
        private partial class OwnSerializerContext : System.Text.Json.Serialization.JsonSerializerContext
        {
        }
    }
}
