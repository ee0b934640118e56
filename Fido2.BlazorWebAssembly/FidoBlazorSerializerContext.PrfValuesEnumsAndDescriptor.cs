namespace Fido2.BlazorWebAssembly
{
    using System;
    using System.CodeDom.Compiler;
    using System.Text.Json;
    using System.Text.Json.Serialization;
    using System.Text.Json.Serialization.Metadata;

    using Fido2NetLib;
    using Fido2NetLib.Objects;

    [JsonSerializable(typeof(CredentialCreateOptions))]
    [JsonSerializable(typeof(AuthenticatorAttestationRawResponse))]
    [JsonSerializable(typeof(AssertionOptions))]
    [JsonSerializable(typeof(AuthenticatorAssertionRawResponse))]
    /// <summary>
    /// Source generated context for Fido2.Models types.
    /// </summary>
    [GeneratedCode("System.Text.Json.SourceGeneration", "8.0.10.36612")]
    public partial class FidoBlazorSerializerContext : JsonSerializerContext, IJsonTypeInfoResolver
    { 
        private JsonTypeInfo<AuthenticationExtensionsPRFValues> Create_AuthenticationExtensionsPRFValues(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<AuthenticationExtensionsPRFValues>(options, out JsonTypeInfo<AuthenticationExtensionsPRFValues> jsonTypeInfo))
            {
                JsonObjectInfoValues<AuthenticationExtensionsPRFValues> objectInfo = new JsonObjectInfoValues<AuthenticationExtensionsPRFValues>
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new AuthenticationExtensionsPRFValues { First = (byte[])args[0] },
                    PropertyMetadataInitializer = _ => AuthenticationExtensionsPRFValuesPropInit(options),
                    ConstructorParameterMetadataInitializer = AuthenticationExtensionsPRFValuesCtorParamInit,
                    SerializeHandler = null
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<AuthenticationExtensionsPRFValues>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static JsonPropertyInfo[] AuthenticationExtensionsPRFValuesPropInit(JsonSerializerOptions options)
        {
            var properties = new JsonPropertyInfo[2];

            var info0 = new JsonPropertyInfoValues<byte[]>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(AuthenticationExtensionsPRFValues),
                Converter = (JsonConverter<byte[]>)ExpandConverter(typeof(byte[]), new Base64UrlConverter(), options, true),
                Getter = static obj => ((AuthenticationExtensionsPRFValues)obj).First,
                Setter = static (obj, value) => ((AuthenticationExtensionsPRFValues)obj).First = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "First",
                JsonPropertyName = "first"
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo<byte[]>(options, info0);
            properties[0].IsRequired = true;

            var info1 = new JsonPropertyInfoValues<byte[]>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(AuthenticationExtensionsPRFValues),
                Converter = (JsonConverter<byte[]>)ExpandConverter(typeof(byte[]), new Base64UrlConverter(), options, true),
                Getter = static obj => ((AuthenticationExtensionsPRFValues)obj).Second,
                Setter = static (obj, value) => ((AuthenticationExtensionsPRFValues)obj).Second = value,
                IgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Second",
                JsonPropertyName = "second"
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo<byte[]>(options, info1);

            return properties;
        }

        private static JsonParameterInfoValues[] AuthenticationExtensionsPRFValuesCtorParamInit() => new JsonParameterInfoValues[]
        {
            new()
            {
                Name = "First",
                ParameterType = typeof(byte[]),
                Position = 0
            }
        };

        public JsonTypeInfo<AuthenticatorAttachment> AuthenticatorAttachment
        {
            get => _AuthenticatorAttachment ??= (JsonTypeInfo<AuthenticatorAttachment>)Options.GetTypeInfo(typeof(AuthenticatorAttachment));
        }

        private JsonTypeInfo<AuthenticatorAttachment> Create_AuthenticatorAttachment(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<AuthenticatorAttachment>(options, out JsonTypeInfo<AuthenticatorAttachment> jsonTypeInfo))
            {
                JsonConverter converter = ExpandConverter(typeof(AuthenticatorAttachment), new FidoEnumConverter<AuthenticatorAttachment>(), options, true);
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<AuthenticatorAttachment>(options, converter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        public JsonTypeInfo<AuthenticatorAttachment?> NullableAuthenticatorAttachment
        {
            get => _NullableAuthenticatorAttachment ??= (JsonTypeInfo<AuthenticatorAttachment?>)Options.GetTypeInfo(typeof(AuthenticatorAttachment?));
        }

        private JsonTypeInfo<AuthenticatorAttachment?> Create_NullableAuthenticatorAttachment(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<AuthenticatorAttachment?>(options, out JsonTypeInfo<AuthenticatorAttachment?> jsonTypeInfo))
            {
                JsonConverter converter = JsonMetadataServices.GetNullableConverter<AuthenticatorAttachment>(options);
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<AuthenticatorAttachment?>(options, converter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        public JsonTypeInfo<AuthenticatorTransport> AuthenticatorTransport
        {
            get => _AuthenticatorTransport ??= (JsonTypeInfo<AuthenticatorTransport>)Options.GetTypeInfo(typeof(AuthenticatorTransport));
        }

        private JsonTypeInfo<AuthenticatorTransport> Create_AuthenticatorTransport(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<AuthenticatorTransport>(options, out JsonTypeInfo<AuthenticatorTransport> jsonTypeInfo))
            {
                JsonConverter converter = ExpandConverter(typeof(AuthenticatorTransport), new FidoEnumConverter<AuthenticatorTransport>(), options, true);
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<AuthenticatorTransport>(options, converter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        public JsonTypeInfo<AuthenticatorTransport[]> AuthenticatorTransportArray
        {
            get => _AuthenticatorTransportArray ??= (JsonTypeInfo<AuthenticatorTransport[]>)Options.GetTypeInfo(typeof(AuthenticatorTransport[]));
        }

        private JsonTypeInfo<AuthenticatorTransport[]> Create_AuthenticatorTransportArray(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<AuthenticatorTransport[]>(options, out JsonTypeInfo<AuthenticatorTransport[]> jsonTypeInfo))
            {
                JsonCollectionInfoValues<AuthenticatorTransport[]> objectInfo = new JsonCollectionInfoValues<AuthenticatorTransport[]>
                {
                    ObjectCreator = null,
                    SerializeHandler = AuthenticatorTransportArraySerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateArrayInfo<AuthenticatorTransport>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private void AuthenticatorTransportArraySerializeHandler(Utf8JsonWriter writer, AuthenticatorTransport[] value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            for (int i = 0; i < value.Length; i++)
            {
                JsonSerializer.Serialize(writer, value[i], AuthenticatorTransport);
            }

            writer.WriteEndArray();
        }

        public JsonTypeInfo<COSE.Algorithm> Algorithm
        {
            get => _Algorithm ??= (JsonTypeInfo<COSE.Algorithm>)Options.GetTypeInfo(typeof(COSE.Algorithm));
        }

        private JsonTypeInfo<COSE.Algorithm> Create_Algorithm(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<COSE.Algorithm>(options, out JsonTypeInfo<COSE.Algorithm> jsonTypeInfo))
            {
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<COSE.Algorithm>(options, JsonMetadataServices.GetEnumConverter<COSE.Algorithm>(options));
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        public JsonTypeInfo<CredentialPropertiesOutput> CredentialPropertiesOutput
        {
            get => _CredentialPropertiesOutput ??= (JsonTypeInfo<CredentialPropertiesOutput>)Options.GetTypeInfo(typeof(CredentialPropertiesOutput));
        }

        private JsonTypeInfo<CredentialPropertiesOutput> Create_CredentialPropertiesOutput(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<CredentialPropertiesOutput>(options, out JsonTypeInfo<CredentialPropertiesOutput> jsonTypeInfo))
            {
                JsonObjectInfoValues<CredentialPropertiesOutput> objectInfo = new JsonObjectInfoValues<CredentialPropertiesOutput>
                {
                    ObjectCreator = static () => new CredentialPropertiesOutput(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => CredentialPropertiesOutputPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    SerializeHandler = CredentialPropertiesOutputSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<CredentialPropertiesOutput>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static JsonPropertyInfo[] CredentialPropertiesOutputPropInit(JsonSerializerOptions options)
        {
            var properties = new JsonPropertyInfo[2];

            var info0 = new JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(CredentialPropertiesOutput),
                Converter = null,
                Getter = static obj => ((CredentialPropertiesOutput)obj).Rk,
                Setter = static (obj, value) => ((CredentialPropertiesOutput)obj).Rk = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Rk",
                JsonPropertyName = "rk"
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo<bool>(options, info0);

            var info1 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(CredentialPropertiesOutput),
                Converter = null,
                Getter = static obj => ((CredentialPropertiesOutput)obj).AuthenticatorDisplayName,
                Setter = static (obj, value) => ((CredentialPropertiesOutput)obj).AuthenticatorDisplayName = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "AuthenticatorDisplayName",
                JsonPropertyName = "authenticatorDisplayName"
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo<string>(options, info1);

            return properties;
        }

        private void CredentialPropertiesOutputSerializeHandler(Utf8JsonWriter writer, CredentialPropertiesOutput value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            // Begin serialization metadata for type Fido2NetLib.Objects.CredentialPropertiesOutput.

            writer.WriteBoolean(PropName_rk, value.Rk);
            writer.WriteString(PropName_authenticatorDisplayName, value.AuthenticatorDisplayName);

            // End serialization metadata for type Fido2NetLib.Objects.CredentialPropertiesOutput.

            writer.WriteEndObject();
        }

        public JsonTypeInfo<CredentialProtectionPolicy> CredentialProtectionPolicy
        {
            get => _CredentialProtectionPolicy ??= (JsonTypeInfo<CredentialProtectionPolicy>)Options.GetTypeInfo(typeof(CredentialProtectionPolicy));
        }

        private JsonTypeInfo<CredentialProtectionPolicy> Create_CredentialProtectionPolicy(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<CredentialProtectionPolicy>(options, out JsonTypeInfo<CredentialProtectionPolicy> jsonTypeInfo))
            {
                JsonConverter converter = ExpandConverter(typeof(CredentialProtectionPolicy), new FidoEnumConverter<CredentialProtectionPolicy>(), options, true);
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<CredentialProtectionPolicy>(options, converter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        public JsonTypeInfo<CredentialProtectionPolicy?> NullableCredentialProtectionPolicy
        {
            get => _NullableCredentialProtectionPolicy ??= (JsonTypeInfo<CredentialProtectionPolicy?>)Options.GetTypeInfo(typeof(CredentialProtectionPolicy?));
        }

        private JsonTypeInfo<CredentialProtectionPolicy?> Create_NullableCredentialProtectionPolicy(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<CredentialProtectionPolicy?>(options, out JsonTypeInfo<CredentialProtectionPolicy?> jsonTypeInfo))
            {
                JsonConverter converter = JsonMetadataServices.GetNullableConverter<CredentialProtectionPolicy>(options);
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<CredentialProtectionPolicy?>(options, converter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        public JsonTypeInfo<LargeBlobSupport> LargeBlobSupport
        {
            get => _LargeBlobSupport ??= (JsonTypeInfo<LargeBlobSupport>)Options.GetTypeInfo(typeof(LargeBlobSupport));
        }

        private JsonTypeInfo<LargeBlobSupport> Create_LargeBlobSupport(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<LargeBlobSupport>(options, out JsonTypeInfo<LargeBlobSupport> jsonTypeInfo))
            {
                JsonConverter converter = ExpandConverter(typeof(LargeBlobSupport), new FidoEnumConverter<LargeBlobSupport>(), options, true);
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<LargeBlobSupport>(options, converter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        public JsonTypeInfo<LargeBlobSupport?> NullableLargeBlobSupport
        {
            get => _NullableLargeBlobSupport ??= (JsonTypeInfo<LargeBlobSupport?>)Options.GetTypeInfo(typeof(LargeBlobSupport?));
        }

        private JsonTypeInfo<LargeBlobSupport?> Create_NullableLargeBlobSupport(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<LargeBlobSupport?>(options, out JsonTypeInfo<LargeBlobSupport?> jsonTypeInfo))
            {
                JsonConverter converter = JsonMetadataServices.GetNullableConverter<LargeBlobSupport>(options);
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<LargeBlobSupport?>(options, converter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        public JsonTypeInfo<PublicKeyCredentialDescriptor> PublicKeyCredentialDescriptor
        {
            get => _PublicKeyCredentialDescriptor ??= (JsonTypeInfo<PublicKeyCredentialDescriptor>)Options.GetTypeInfo(typeof(PublicKeyCredentialDescriptor));
        }

        private JsonTypeInfo<PublicKeyCredentialDescriptor> Create_PublicKeyCredentialDescriptor(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<PublicKeyCredentialDescriptor>(options, out JsonTypeInfo<PublicKeyCredentialDescriptor> jsonTypeInfo))
            {
                JsonObjectInfoValues<PublicKeyCredentialDescriptor> objectInfo = new JsonObjectInfoValues<PublicKeyCredentialDescriptor>
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new PublicKeyCredentialDescriptor((PublicKeyCredentialType)args[0], (byte[])args[1], (AuthenticatorTransport[])args[2]),
                    PropertyMetadataInitializer = _ => PublicKeyCredentialDescriptorPropInit(options),
                    ConstructorParameterMetadataInitializer = PublicKeyCredentialDescriptorCtorParamInit,
                    SerializeHandler = null
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<PublicKeyCredentialDescriptor>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
