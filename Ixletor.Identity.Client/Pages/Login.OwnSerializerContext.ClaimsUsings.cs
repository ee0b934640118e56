using Blazored.LocalStorage;
using Fido2NetLib;
using Fido2NetLib.Objects;
using Fido2NetLib.Serialization;
using Microsoft.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components;
using System.Security.Claims;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Web;
using Ixletor.Identity.Client.Models;
using Ixletor.Identity.Client.Resources;
namespace Ixletor.Identity.Client.Pages;
[Route("/wasm/Login")]
public partial class Login : ComponentBase
{
    [JsonSerializable(typeof(CredentialCreateOptions))]
    [JsonSerializable(typeof(AssertionOptions))]
    [JsonSerializable(typeof(LoginResult))]
    [JsonSerializable(typeof(AuthenticatorAssertionRawResponse))]
    [JsonSerializable(typeof(AuthenticatorAttestationRawResponse))]
    private partial class OwnSerializerContext : JsonSerializerContext;
}
