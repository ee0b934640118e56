#pragma warning disable 1591
namespace Ixletor.Identity.Client.Pages {
#line hidden
    using System.Text.Json;
    using System.Text.Json.Serialization;
    using System.Text.Json.Serialization.Metadata;
    using System;
    using Ixletor.Identity.Client.Models;
    
    #nullable disable
    public partial class Login
    {
        private partial class OwnSerializerContext : JsonSerializerContext, IJsonTypeInfoResolver
        {
            private static JsonPropertyInfo[] AuthenticatorAttestationRawResponsePropInit(JsonSerializerOptions options)
            {
                var properties = new JsonPropertyInfo[6];

                var info0 = new JsonPropertyInfoValues<byte[]>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = false,
                    DeclaringType = typeof(global::Fido2NetLib.AuthenticatorAttestationRawResponse),
                    Converter = (JsonConverter<byte[]>)ExpandConverter(typeof(byte[]), new global::Fido2NetLib.Base64UrlConverter(), options, true),
                    Getter = static (obj) => ((global::Fido2NetLib.AuthenticatorAttestationRawResponse)obj).Id,
                    Setter = static (obj, value) => ((global::Fido2NetLib.AuthenticatorAttestationRawResponse)obj).Id = value,
                    IgnoreCondition = null,
                    HasJsonInclude = false,
                    IsExtensionData = false,
                    NumberHandling = null,
                    PropertyName = "Id",
                    JsonPropertyName = "id",
                    AttributeProviderFactory = static () => typeof(global::Fido2NetLib.AuthenticatorAttestationRawResponse).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(byte[]), global::System.Array.Empty<global::System.Type>(), null),
                };
                properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);

                var info1 = new JsonPropertyInfoValues<byte[]>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = false,
                    DeclaringType = typeof(global::Fido2NetLib.AuthenticatorAttestationRawResponse),
                    Converter = (JsonConverter<byte[]>)ExpandConverter(typeof(byte[]), new global::Fido2NetLib.Base64UrlConverter(), options, true),
                    Getter = static (obj) => ((global::Fido2NetLib.AuthenticatorAttestationRawResponse)obj).RawId,
                    Setter = static (obj, value) => ((global::Fido2NetLib.AuthenticatorAttestationRawResponse)obj).RawId = value,
                    IgnoreCondition = null,
                    HasJsonInclude = false,
                    IsExtensionData = false,
                    NumberHandling = null,
                    PropertyName = "RawId",
                    JsonPropertyName = "rawId",
                    AttributeProviderFactory = static () => typeof(global::Fido2NetLib.AuthenticatorAttestationRawResponse).GetProperty("RawId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(byte[]), global::System.Array.Empty<global::System.Type>(), null),
                };
                properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);

                var info2 = new JsonPropertyInfoValues<global::Fido2NetLib.Objects.PublicKeyCredentialType>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = false,
                    DeclaringType = typeof(global::Fido2NetLib.AuthenticatorAttestationRawResponse),
                    Converter = null,
                    Getter = static (obj) => ((global::Fido2NetLib.AuthenticatorAttestationRawResponse)obj).Type,
                    Setter = static (obj, value) => ((global::Fido2NetLib.AuthenticatorAttestationRawResponse)obj).Type = value,
                    IgnoreCondition = null,
                    HasJsonInclude = false,
                    IsExtensionData = false,
                    NumberHandling = null,
                    PropertyName = "Type",
                    JsonPropertyName = "type",
                    AttributeProviderFactory = static () => typeof(global::Fido2NetLib.AuthenticatorAttestationRawResponse).GetProperty("Type", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(global::Fido2NetLib.Objects.PublicKeyCredentialType), global::System.Array.Empty<global::System.Type>(), null),
                };
                properties[2] = JsonMetadataServices.CreatePropertyInfo(options, info2);

                var info3 = new JsonPropertyInfoValues<global::Fido2NetLib.AuthenticatorAttestationRawResponse.AttestationResponse>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = false,
                    DeclaringType = typeof(global::Fido2NetLib.AuthenticatorAttestationRawResponse),
                    Converter = null,
                    Getter = static (obj) => ((global::Fido2NetLib.AuthenticatorAttestationRawResponse)obj).Response,
                    Setter = static (obj, value) => ((global::Fido2NetLib.AuthenticatorAttestationRawResponse)obj).Response = value,
                    IgnoreCondition = null,
                    HasJsonInclude = false,
                    IsExtensionData = false,
                    NumberHandling = null,
                    PropertyName = "Response",
                    JsonPropertyName = "response",
                    AttributeProviderFactory = static () => typeof(global::Fido2NetLib.AuthenticatorAttestationRawResponse).GetProperty("Response", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(global::Fido2NetLib.AuthenticatorAttestationRawResponse.AttestationResponse), global::System.Array.Empty<global::System.Type>(), null),
                };
                properties[3] = JsonMetadataServices.CreatePropertyInfo(options, info3);

                var info4 = new JsonPropertyInfoValues<global::Fido2NetLib.Objects.AuthenticationExtensionsClientOutputs>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = false,
                    DeclaringType = typeof(global::Fido2NetLib.AuthenticatorAttestationRawResponse),
                    Converter = null,
                    Getter = static (obj) => ((global::Fido2NetLib.AuthenticatorAttestationRawResponse)obj).Extensions,
                    Setter = static (obj, value) => ((global::Fido2NetLib.AuthenticatorAttestationRawResponse)obj).Extensions = value,
                    IgnoreCondition = null,
                    HasJsonInclude = false,
                    IsExtensionData = false,
                    NumberHandling = null,
                    PropertyName = "Extensions",
                    JsonPropertyName = "extensions",
                    AttributeProviderFactory = static () => typeof(global::Fido2NetLib.AuthenticatorAttestationRawResponse).GetProperty("Extensions", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(global::Fido2NetLib.Objects.AuthenticationExtensionsClientOutputs), global::System.Array.Empty<global::System.Type>(), null),
                };
                properties[4] = JsonMetadataServices.CreatePropertyInfo(options, info4);

                var info5 = new JsonPropertyInfoValues<global::Fido2NetLib.Objects.AuthenticationExtensionsClientOutputs>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = false,
                    DeclaringType = typeof(global::Fido2NetLib.AuthenticatorAttestationRawResponse),
                    Converter = null,
                    Getter = static (obj) => ((global::Fido2NetLib.AuthenticatorAttestationRawResponse)obj).ClientExtensionResults,
                    Setter = static (obj, value) => ((global::Fido2NetLib.AuthenticatorAttestationRawResponse)obj).ClientExtensionResults = value,
                    IgnoreCondition = null,
                    HasJsonInclude = false,
                    IsExtensionData = false,
                    NumberHandling = null,
                    PropertyName = "ClientExtensionResults",
                    JsonPropertyName = "clientExtensionResults",
                    AttributeProviderFactory = static () => typeof(global::Fido2NetLib.AuthenticatorAttestationRawResponse).GetProperty("ClientExtensionResults", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(global::Fido2NetLib.Objects.AuthenticationExtensionsClientOutputs), global::System.Array.Empty<global::System.Type>(), null),
                };
                properties[5] = JsonMetadataServices.CreatePropertyInfo(options, info5);

                return properties;
            }

            /// <summary>
            /// Defines the source generated JSON serialization contract metadata for a given type.
            /// </summary>
            public JsonTypeInfo<global::Fido2NetLib.AuthenticatorAttestationRawResponse.AttestationResponse> AttestationResponse
            {
                get => _AttestationResponse ?? (_AttestationResponse = (JsonTypeInfo<global::Fido2NetLib.AuthenticatorAttestationRawResponse.AttestationResponse>)Options.GetTypeInfo(typeof(global::Fido2NetLib.AuthenticatorAttestationRawResponse.AttestationResponse)));
            }

            private JsonTypeInfo<global::Fido2NetLib.AuthenticatorAttestationRawResponse.AttestationResponse> Create_AttestationResponse(JsonSerializerOptions options)
            {
                if (!TryGetTypeInfoForRuntimeCustomConverter<global::Fido2NetLib.AuthenticatorAttestationRawResponse.AttestationResponse>(options, out JsonTypeInfo<global::Fido2NetLib.AuthenticatorAttestationRawResponse.AttestationResponse> jsonTypeInfo))
                {
                    var objectInfo = new JsonObjectInfoValues<global::Fido2NetLib.AuthenticatorAttestationRawResponse.AttestationResponse>
                    {
                        ObjectCreator = static () => new global::Fido2NetLib.AuthenticatorAttestationRawResponse.AttestationResponse(),
                        PropertyMetadataInitializer = (JsonSerializerContext _) => AttestationResponsePropInit(options),
                        ConstructorAttributeProviderFactory = static () => typeof(global::Fido2NetLib.AuthenticatorAttestationRawResponse.AttestationResponse).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, global::System.Array.Empty<global::System.Type>(), null),
                    };

                    jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::Fido2NetLib.AuthenticatorAttestationRawResponse.AttestationResponse>(options, objectInfo);
                    jsonTypeInfo.NumberHandling = null;
                }

                jsonTypeInfo.OriginatingResolver = this;
                return jsonTypeInfo;
            }

            private static JsonPropertyInfo[] AttestationResponsePropInit(JsonSerializerOptions options)
            {
                var properties = new JsonPropertyInfo[3];

                var info0 = new JsonPropertyInfoValues<byte[]>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = false,
                    DeclaringType = typeof(global::Fido2NetLib.AuthenticatorAttestationRawResponse.AttestationResponse),
                    Converter = (JsonConverter<byte[]>)ExpandConverter(typeof(byte[]), new global::Fido2NetLib.Base64UrlConverter(), options, true),
                    Getter = static (obj) => ((global::Fido2NetLib.AuthenticatorAttestationRawResponse.AttestationResponse)obj).AttestationObject,
                    Setter = static (obj, value) => ((global::Fido2NetLib.AuthenticatorAttestationRawResponse.AttestationResponse)obj).AttestationObject = value,
                    IgnoreCondition = null,
                    HasJsonInclude = false,
                    IsExtensionData = false,
                    NumberHandling = null,
                    PropertyName = "AttestationObject",
                    JsonPropertyName = "attestationObject",
                    AttributeProviderFactory = static () => typeof(global::Fido2NetLib.AuthenticatorAttestationRawResponse.AttestationResponse).GetProperty("AttestationObject", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(byte[]), global::System.Array.Empty<global::System.Type>(), null),
                };
                properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);

                var info1 = new JsonPropertyInfoValues<byte[]>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = false,
                    DeclaringType = typeof(global::Fido2NetLib.AuthenticatorAttestationRawResponse.AttestationResponse),
                    Converter = (JsonConverter<byte[]>)ExpandConverter(typeof(byte[]), new global::Fido2NetLib.Base64UrlConverter(), options, true),
                    Getter = static (obj) => ((global::Fido2NetLib.AuthenticatorAttestationRawResponse.AttestationResponse)obj).ClientDataJson,
                    Setter = static (obj, value) => ((global::Fido2NetLib.AuthenticatorAttestationRawResponse.AttestationResponse)obj).ClientDataJson = value,
                    IgnoreCondition = null,
                    HasJsonInclude = false,
                    IsExtensionData = false,
                    NumberHandling = null,
                    PropertyName = "ClientDataJson",
                    JsonPropertyName = "clientDataJSON",
                    AttributeProviderFactory = static () => typeof(global::Fido2NetLib.AuthenticatorAttestationRawResponse.AttestationResponse).GetProperty("ClientDataJson", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(byte[]), global::System.Array.Empty<global::System.Type>(), null),
                };
                properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);

                var info2 = new JsonPropertyInfoValues<global::Fido2NetLib.Objects.AuthenticatorTransport[]>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = false,
                    DeclaringType = typeof(global::Fido2NetLib.AuthenticatorAttestationRawResponse.AttestationResponse),
                    Converter = null,
                    Getter = static (obj) => ((global::Fido2NetLib.AuthenticatorAttestationRawResponse.AttestationResponse)obj).Transports,
                    Setter = static (obj, value) => ((global::Fido2NetLib.AuthenticatorAttestationRawResponse.AttestationResponse)obj).Transports = value,
                    IgnoreCondition = null,
                    HasJsonInclude = false,
                    IsExtensionData = false,
                    NumberHandling = null,
                    PropertyName = "Transports",
                    JsonPropertyName = "transports",
                    AttributeProviderFactory = static () => typeof(global::Fido2NetLib.AuthenticatorAttestationRawResponse.AttestationResponse).GetProperty("Transports", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(global::Fido2NetLib.Objects.AuthenticatorTransport[]), global::System.Array.Empty<global::System.Type>(), null),
                };
                properties[2] = JsonMetadataServices.CreatePropertyInfo(options, info2);

                return properties;
            }

            /// <summary>
            /// Defines the source generated JSON serialization contract metadata for a given type.
            /// </summary>
            public JsonTypeInfo<global::Fido2NetLib.AuthenticatorSelection> AuthenticatorSelection
            {
                get => _AuthenticatorSelection ?? (_AuthenticatorSelection = (JsonTypeInfo<global::Fido2NetLib.AuthenticatorSelection>)Options.GetTypeInfo(typeof(global::Fido2NetLib.AuthenticatorSelection)));
            }
            
            private JsonTypeInfo<global::Fido2NetLib.AuthenticatorSelection> Create_AuthenticatorSelection(JsonSerializerOptions options)
            {
                if (!TryGetTypeInfoForRuntimeCustomConverter<global::Fido2NetLib.AuthenticatorSelection>(options, out JsonTypeInfo<global::Fido2NetLib.AuthenticatorSelection> jsonTypeInfo))
                {
                    var objectInfo = new JsonObjectInfoValues<global::Fido2NetLib.AuthenticatorSelection>
                    {
                        ObjectCreator = static () => new global::Fido2NetLib.AuthenticatorSelection(),
                        PropertyMetadataInitializer = (JsonSerializerContext _) => AuthenticatorSelectionPropInit(options),
                        ConstructorAttributeProviderFactory = static () => typeof(global::Fido2NetLib.AuthenticatorSelection).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, global::System.Array.Empty<global::System.Type>(), null),
                        SerializeHandler = AuthenticatorSelectionSerializeHandler,
                    };

                    jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::Fido2NetLib.AuthenticatorSelection>(options, objectInfo);
                    jsonTypeInfo.NumberHandling = null;
                }

                jsonTypeInfo.OriginatingResolver = this;
                return jsonTypeInfo;
            }
        }
    }
}
#pragma warning restore 1591
