using Blazored.LocalStorage;
using Fido2NetLib;
using Fido2NetLib.Objects;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.JSInterop;
using System.Text.Json.Serialization;
using Toolbelt.Blazor;
using static System.Net.WebRequestMethods;
using Ixletor.Identity.Client.Models;
using System.Text.Json;

using AssertionOptions = Fido2NetLib.AssertionOptions;

namespace Ixletor.Identity.Client.Pages
{
    [Route("/wasm/Login")]
    public partial class Login : ComponentBase
    {

        [JsonSerializable(typeof(Fido2NetLib.AuthenticatorAssertionRawResponse))]
        [JsonSerializable(typeof(Fido2NetLib.AuthenticatorAttestationRawResponse))]
        [JsonSerializable(typeof(Fido2NetLib.CredentialCreateOptions))]
        [JsonSerializable(typeof(Fido2NetLib.AssertionOptions))]
        [JsonSerializable(typeof(Models.LoginResult))]
        private partial class OwnSerializerContext : JsonSerializerContext
        {
        }
    }
}
