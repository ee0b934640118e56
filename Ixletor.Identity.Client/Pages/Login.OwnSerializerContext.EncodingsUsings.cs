using Blazored.LocalStorage;
using Fido2NetLib;
using Fido2NetLib.Objects;
using Microsoft.AspNetCore.Components;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using Ixletor.Identity.Client.Base;
using Ixletor.Identity.Client.Models;

namespace Ixletor.Identity.Client.Pages
{
    [Route("/wasm/Login")]
    public partial class Login : ComponentBase
    {
        [JsonSerializable(typeof(LoginResult))]
        [JsonSerializable(typeof(CredentialCreateOptions))]
        [JsonSerializable(typeof(AuthenticatorAttestationRawResponse))]
        [JsonSerializable(typeof(AssertionOptions))]
        [JsonSerializable(typeof(AuthenticatorAssertionRawResponse))]
        private partial class OwnSerializerContext : JsonSerializerContext;
    }
}
