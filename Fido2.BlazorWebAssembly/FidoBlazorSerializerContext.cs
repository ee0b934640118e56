namespace Fido2.BlazorWebAssembly;

using System.Text.Json.Serialization;

using Fido2NetLib;
using Fido2NetLib.Serialization;

[JsonSerializable(typeof(CredentialCreateOptions))]
[JsonSerializable(typeof(AssertionOptions))]
[JsonSerializable(typeof(AuthenticatorAssertionRawResponse))]
[JsonSerializable(typeof(AuthenticatorAttestationRawResponse))]
public partial class FidoBlazorSerializerContext : JsonSerializerContext { }
