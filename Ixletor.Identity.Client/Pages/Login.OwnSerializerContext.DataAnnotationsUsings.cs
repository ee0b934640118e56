using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Blazored.LocalStorage;
using Fido2NetLib;
using Fido2NetLib.Objects.COSE;
using Microsoft.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components;
using Ixletor.Identity.Client.Models;

namespace Ixletor.Identity.Client.Pages
{
    [Route("/wasm/Login")]
    public partial class Login
    {
        [JsonSerializable(typeof(AssertionOptions))]
        [JsonSerializable(typeof(AuthenticatorAssertionRawResponse))]
        [JsonSerializable(typeof(CredentialCreateOptions))]
        [JsonSerializable(typeof(AuthenticatorAttestationRawResponse))]
        [JsonSerializable(typeof(LoginResult))]
        private partial class OwnSerializerContext : JsonSerializerContext;
    }
}
