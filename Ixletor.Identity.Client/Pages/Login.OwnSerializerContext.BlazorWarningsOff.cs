using Blazored.LocalStorage;
using Fido2NetLib;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System.Text.Json;
using System.Text.Json.Serialization;
using Ixletor.Identity.Client.Models;

namespace Ixletor.Identity.Client.Pages;

#pragma warning disable BL0007
#pragma warning disable BL0005

[Route("/wasm/Login")]
public partial class Login
{
    [JsonSerializable(typeof(CredentialCreateOptions))]
    [JsonSerializable(typeof(AuthenticatorAttestationRawResponse))]
    [JsonSerializable(typeof(AssertionOptions))]
    [JsonSerializable(typeof(AuthenticatorAssertionRawResponse))]
    [JsonSerializable(typeof(LoginResult))]
    private partial class OwnSerializerContext : JsonSerializerContext;
}
