using Blazored.LocalStorage;
using Fido2NetLib;
using Fido2NetLib.Objects;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.WebAssembly.Services;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.JSInterop;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using Ixletor.Identity.Client.Models;
using Ixletor.Identity.Client.Services;

namespace Ixletor.Identity.Client.Pages;

[Route("/wasm/Login")]
public partial class Login : ComponentBase
{
    [JsonSerializable(typeof(AssertionOptions))]
    [JsonSerializable(typeof(AuthenticatorAssertionRawResponse))]
    [JsonSerializable(typeof(LoginResult))]
    [JsonSerializable(typeof(CredentialCreateOptions))]
    [JsonSerializable(typeof(AuthenticatorAttestationRawResponse))]
    private partial class OwnSerializerContext : JsonSerializerContext { }
}
