/*
 * Supplies the Login component with JSON options backed by a compile-time generated serializer
 * context for the login result and the FIDO2 assertion and attestation types.
 */
using System.Text.Json.Serialization;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Ixletor.Identity.Client.Models;
using Fido2NetLib;
using System.Text.Json;

namespace Ixletor.Identity.Client.Pages;

[Route("/wasm/Login")]
public partial class Login: ComponentBase
{
    #region "Json serializer"
    [JsonSerializable(typeof(LoginResult))]
    [JsonSerializable(typeof(AssertionOptions))]
    [JsonSerializable(typeof(CredentialCreateOptions))]
    [JsonSerializable(typeof(AuthenticatorAssertionRawResponse))]
    [JsonSerializable(typeof(AuthenticatorAttestationRawResponse))]
    partial class OwnSerializerContext : JsonSerializerContext
    {
    }
    /// <summary>
    /// Builds a new options instance on each call, and the context provides metadata only for the
    /// five listed types.
    /// </summary>
    private JsonSerializerOptions SerializerOptions()
    {
        // Case-insensitive matching lets camelCase JSON names bind to the PascalCase properties.
        return new JsonSerializerOptions()
        {
            TypeInfoResolver = new OwnSerializerContext(),
            PropertyNameCaseInsensitive = true
        };
    }
    #endregion

}
