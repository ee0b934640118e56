using Blazored.LocalStorage;
using Fido2Client = Fido2.BlazorWebAssembly.Fido2;
using Fido2NetLib;
using Fido2NetLib.Objects;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.JSInterop;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System.Text.Json;
using System.Text.Json.Serialization;
using Ixletor.Identity.Client.Models;
using Ixletor.Identity.Client.Services;


namespace Ixletor.Identity.Client.Pages
{
	[Route("/wasm/Login")]
    public partial class Login : ComponentBase
    {
        [JsonSerializable(typeof(LoginResult))]
        [JsonSerializable(typeof(AssertionOptions))]
        [JsonSerializable(typeof(CredentialCreateOptions))]
        [JsonSerializable(typeof(AuthenticatorAssertionRawResponse))]
        [JsonSerializable(typeof(AuthenticatorAttestationRawResponse))]
        private partial class OwnSerializerContext : JsonSerializerContext { }

	}
}
