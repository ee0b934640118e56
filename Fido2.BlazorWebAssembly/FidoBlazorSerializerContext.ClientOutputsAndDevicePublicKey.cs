/*
 * Supplies System.Text.Json metadata for the WebAuthn extension types so that a Blazor WebAssembly
 * client can serialize them without reflection. Each public JsonTypeInfo property caches the
 * result of Options.GetTypeInfo in a backing field, so the first access builds the metadata and
 * later accesses reuse it. Each Create_ method first defers to any custom converter registered in
 * the options. Otherwise it builds object metadata from a creator delegate and a PropInit method
 * that lists the JSON properties. Serialization takes one of two routes: a type with a
 * SerializeHandler can be written directly, while a type without one is written from its property
 * metadata and read back through its constructor.
 */
using Fido2NetLib;
using Fido2NetLib.Objects;
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using static System.Text.Json.JsonSerializer;

namespace Fido2.BlazorWebAssembly
{
    public partial class FidoBlazorSerializerContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        /// <summary>
        /// Builds one JsonPropertyInfo for each of the nine properties of
        /// AuthenticationExtensionsClientOutputs. Each entry pairs a C# property name with the key
        /// used in JSON, gives getter and setter lambdas that cast the boxed instance to the
        /// declaring type, and is registered through CreatePropertyInfo against the same options.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] AuthenticationExtensionsClientOutputsPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            // The array length has to equal the number of infoN entries filled below, here indices
            // 0 through 8. Adding a property without enlarging the array throws
            // IndexOutOfRangeException. Enlarging it without filling the new slot leaves a null
            // entry.
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[9];
            // The property is declared as object?, so the value is written according to whatever
            // runtime type it holds. Its JSON key "example.extension.bool" is emitted as a single
            // key containing dots, not as nested objects.
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<object?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Fido2NetLib.Objects.AuthenticationExtensionsClientOutputs),
                Converter = null,
                Getter = static obj => ((global::Fido2NetLib.Objects.AuthenticationExtensionsClientOutputs)obj).Example,
                Setter = static (obj, value) => ((global::Fido2NetLib.Objects.AuthenticationExtensionsClientOutputs)obj).Example = value,
                IgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Example",
                JsonPropertyName = "example.extension.bool"
            };
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);
            // AppID is a non-nullable bool with no per-property ignore condition. Whether a false
            // value is written therefore depends on the DefaultIgnoreCondition in the options.
            // Under the default options it is written as "appid": false.
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Fido2NetLib.Objects.AuthenticationExtensionsClientOutputs),
                Converter = null,
                Getter = static obj => ((global::Fido2NetLib.Objects.AuthenticationExtensionsClientOutputs)obj).AppID,
                Setter = static (obj, value) => ((global::Fido2NetLib.Objects.AuthenticationExtensionsClientOutputs)obj).AppID = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "AppID",
                JsonPropertyName = "appid"
            };
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);
            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string[]?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Fido2NetLib.Objects.AuthenticationExtensionsClientOutputs),
                Converter = null,
                Getter = static obj => ((global::Fido2NetLib.Objects.AuthenticationExtensionsClientOutputs)obj).Extensions,
                Setter = static (obj, value) => ((global::Fido2NetLib.Objects.AuthenticationExtensionsClientOutputs)obj).Extensions = value,
                IgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Extensions",
                JsonPropertyName = "exts"
            };
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info2);
            // A jagged ulong array is written as nested JSON arrays, for example new[] { new
            // ulong[] { 2, 4, 1 } } becomes "uvm": [[2,4,1]]. It is omitted entirely when null.
            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<ulong[][]?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Fido2NetLib.Objects.AuthenticationExtensionsClientOutputs),
                Converter = null,
                Getter = static obj => ((global::Fido2NetLib.Objects.AuthenticationExtensionsClientOutputs)obj).UserVerificationMethod,
                Setter = static (obj, value) => ((global::Fido2NetLib.Objects.AuthenticationExtensionsClientOutputs)obj).UserVerificationMethod = value,
                IgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "UserVerificationMethod",
                JsonPropertyName = "uvm"
            };
            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info3);
            // The nested DevicePubKey value is serialized with the metadata for
            // AuthenticationExtensionsDevicePublicKeyOutputs defined further down. Its two byte
            // arrays therefore appear as base64url strings inside "devicePubKey".
            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Fido2NetLib.Objects.AuthenticationExtensionsDevicePublicKeyOutputs?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Fido2NetLib.Objects.AuthenticationExtensionsClientOutputs),
                Converter = null,
                Getter = static obj => ((global::Fido2NetLib.Objects.AuthenticationExtensionsClientOutputs)obj).DevicePubKey,
                Setter = static (obj, value) => ((global::Fido2NetLib.Objects.AuthenticationExtensionsClientOutputs)obj).DevicePubKey = value,
                IgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "DevicePubKey",
                JsonPropertyName = "devicePubKey"
            };
            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info4);
            var info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Fido2NetLib.Objects.CredentialPropertiesOutput?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Fido2NetLib.Objects.AuthenticationExtensionsClientOutputs),
                Converter = null,
                Getter = static obj => ((global::Fido2NetLib.Objects.AuthenticationExtensionsClientOutputs)obj).CredProps,
                Setter = static (obj, value) => ((global::Fido2NetLib.Objects.AuthenticationExtensionsClientOutputs)obj).CredProps = value,
                IgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "CredProps",
                JsonPropertyName = "credProps"
            };
            properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info5);
            var info6 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Fido2NetLib.Objects.AuthenticationExtensionsPRFOutputs?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Fido2NetLib.Objects.AuthenticationExtensionsClientOutputs),
                Converter = null,
                Getter = static obj => ((global::Fido2NetLib.Objects.AuthenticationExtensionsClientOutputs)obj).PRF,
                Setter = static (obj, value) => ((global::Fido2NetLib.Objects.AuthenticationExtensionsClientOutputs)obj).PRF = value,
                IgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "PRF",
                JsonPropertyName = "prf"
            };
            properties[6] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info6);
            var info7 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Fido2NetLib.Objects.AuthenticationExtensionsLargeBlobOutputs?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Fido2NetLib.Objects.AuthenticationExtensionsClientOutputs),
                Converter = null,
                Getter = static obj => ((global::Fido2NetLib.Objects.AuthenticationExtensionsClientOutputs)obj).LargeBlob,
                Setter = static (obj, value) => ((global::Fido2NetLib.Objects.AuthenticationExtensionsClientOutputs)obj).LargeBlob = value,
                IgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "LargeBlob",
                JsonPropertyName = "largeBlob"
            };
            properties[7] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info7);
            // CredProtect is a nullable value. Converter is null, so the converter comes from the
            // options and any attributes on the type. The key is dropped when the property has no
            // value.
            var info8 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Fido2NetLib.Objects.CredentialProtectionPolicy?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Fido2NetLib.Objects.AuthenticationExtensionsClientOutputs),
                Converter = null,
                Getter = static obj => ((global::Fido2NetLib.Objects.AuthenticationExtensionsClientOutputs)obj).CredProtect,
                Setter = static (obj, value) => ((global::Fido2NetLib.Objects.AuthenticationExtensionsClientOutputs)obj).CredProtect = value,
                IgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "CredProtect",
                JsonPropertyName = "credProtect"
            };
            properties[8] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info8);
            // The order of this array is the order in which the properties are written when
            // serialization runs from metadata.
            return properties;
        }

        /// <summary>
        /// Lazily caches the metadata for the inputs type. On first access ??= calls
        /// Options.GetTypeInfo, which resolves through this context into
        /// Create_AuthenticationExtensionsDevicePublicKeyInputs. Later accesses return the stored
        /// field without calling the options again.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Fido2NetLib.Objects.AuthenticationExtensionsDevicePublicKeyInputs> AuthenticationExtensionsDevicePublicKeyInputs => _AuthenticationExtensionsDevicePublicKeyInputs ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Fido2NetLib.Objects.AuthenticationExtensionsDevicePublicKeyInputs>)Options.GetTypeInfo(typeof(global::Fido2NetLib.Objects.AuthenticationExtensionsDevicePublicKeyInputs));

        /// <summary>
        /// Builds the metadata for AuthenticationExtensionsDevicePublicKeyInputs. If the options
        /// contain a custom converter for this type, TryGetTypeInfoForRuntimeCustomConverter
        /// returns metadata based on that converter and none of the property setup below runs.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Fido2NetLib.Objects.AuthenticationExtensionsDevicePublicKeyInputs> Create_AuthenticationExtensionsDevicePublicKeyInputs(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Fido2NetLib.Objects.AuthenticationExtensionsDevicePublicKeyInputs>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Fido2NetLib.Objects.AuthenticationExtensionsDevicePublicKeyInputs> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Fido2NetLib.Objects.AuthenticationExtensionsDevicePublicKeyInputs>
                {
                    // Deserialization creates the instance through the parameterless constructor
                    // and then assigns each property through the setters listed in the PropInit
                    // method.
                    ObjectCreator = static () => new global::Fido2NetLib.Objects.AuthenticationExtensionsDevicePublicKeyInputs(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => AuthenticationExtensionsDevicePublicKeyInputsPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    SerializeHandler = AuthenticationExtensionsDevicePublicKeyInputsSerializeHandler
                };
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                // A null NumberHandling means no type-level override, so number handling follows
                // the options.
                jsonTypeInfo.NumberHandling =
                null;
            }
            // Set on both branches, including when a custom converter was found, so that the
            // metadata is always attributed to this context as its resolver.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Describes the two properties of the inputs type. Neither has an ignore condition, so
        /// under the default options both are written even when null.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] AuthenticationExtensionsDevicePublicKeyInputsPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[2];
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Fido2NetLib.Objects.AuthenticationExtensionsDevicePublicKeyInputs),
                Converter = null,
                Getter = static obj => ((global::Fido2NetLib.Objects.AuthenticationExtensionsDevicePublicKeyInputs)obj).Attestation,
                Setter = static (obj, value) => ((global::Fido2NetLib.Objects.AuthenticationExtensionsDevicePublicKeyInputs)obj).Attestation = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Attestation",
                JsonPropertyName = "attestation"
            };
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string[]>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Fido2NetLib.Objects.AuthenticationExtensionsDevicePublicKeyInputs),
                Converter = null,
                Getter = static obj => ((global::Fido2NetLib.Objects.AuthenticationExtensionsDevicePublicKeyInputs)obj).AttestationFormats,
                Setter = static (obj, value) => ((global::Fido2NetLib.Objects.AuthenticationExtensionsDevicePublicKeyInputs)obj).AttestationFormats = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "AttestationFormats",
                JsonPropertyName = "attestationFormats"
            };
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);
            return properties;
        }

        /// <summary>
        /// Writes the inputs object directly with Utf8JsonWriter and must stay consistent with the
        /// property list above. A null instance becomes a JSON null. Otherwise the output has a
        /// fixed key order, for example {"attestation":"none","attestationFormats":["packed"]}.
        /// </summary>
        private void AuthenticationExtensionsDevicePublicKeyInputsSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Fido2NetLib.Objects.AuthenticationExtensionsDevicePublicKeyInputs? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartObject();
            // Utf8JsonWriter.WriteString writes a JSON null when the string is null, so a missing
            // Attestation still produces the "attestation" key.
            writer.WriteString(PropName_attestation, value.Attestation);
            // The property name is written separately here because the array value is produced by
            // another handler that expects the writer to be positioned at a value.
            writer.WritePropertyName(PropName_attestationFormats);
            StringArraySerializeHandler(writer, value.AttestationFormats);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Caches the metadata for the outputs type in the same lazy way as the inputs accessor
        /// above, resolving through Create_AuthenticationExtensionsDevicePublicKeyOutputs on first
        /// use.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Fido2NetLib.Objects.AuthenticationExtensionsDevicePublicKeyOutputs> AuthenticationExtensionsDevicePublicKeyOutputs => _AuthenticationExtensionsDevicePublicKeyOutputs ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Fido2NetLib.Objects.AuthenticationExtensionsDevicePublicKeyOutputs>)Options.GetTypeInfo(typeof(global::Fido2NetLib.Objects.AuthenticationExtensionsDevicePublicKeyOutputs));

        /// <summary>
        /// Builds the metadata for AuthenticationExtensionsDevicePublicKeyOutputs. This type has no
        /// parameterless creator and no SerializeHandler. Reading therefore always goes through the
        /// two-argument constructor, and writing always uses the property metadata with its
        /// base64url converters.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Fido2NetLib.Objects.AuthenticationExtensionsDevicePublicKeyOutputs> Create_AuthenticationExtensionsDevicePublicKeyOutputs(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Fido2NetLib.Objects.AuthenticationExtensionsDevicePublicKeyOutputs>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Fido2NetLib.Objects.AuthenticationExtensionsDevicePublicKeyOutputs> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Fido2NetLib.Objects.AuthenticationExtensionsDevicePublicKeyOutputs>
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::Fido2NetLib.Objects.AuthenticationExtensionsDevicePublicKeyOutputs((byte[])args[0], (byte[])args[1]),
                    PropertyMetadataInitializer = _ => AuthenticationExtensionsDevicePublicKeyOutputsPropInit(options),
                    ConstructorParameterMetadataInitializer = AuthenticationExtensionsDevicePublicKeyOutputsCtorParamInit,
                    SerializeHandler = null
                };
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling =
                null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Describes the two byte-array properties of the outputs type. Both are read-only here,
        /// with Setter null, because their values arrive through the constructor. Their JSON names
        /// match the constructor parameter names, which is how the serializer binds keys to
        /// arguments.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] AuthenticationExtensionsDevicePublicKeyOutputsPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[2];
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<byte[]>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Fido2NetLib.Objects.AuthenticationExtensionsDevicePublicKeyOutputs),
                Converter = (global::System.Text.Json.Serialization.JsonConverter<byte[]>)ExpandConverter(typeof(byte[]), new Base64UrlConverter(), options, true),
                Getter = static obj => ((global::Fido2NetLib.Objects.AuthenticationExtensionsDevicePublicKeyOutputs)obj).AuthenticatorOutput,
                Setter = null,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "AuthenticatorOutput",
                JsonPropertyName = "authenticatorOutput"
            };
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<byte[]>
            {
                // Signature uses the same base64url conversion as AuthenticatorOutput, so both
                // arrays in "devicePubKey" share one string encoding.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Fido2NetLib.Objects.AuthenticationExtensionsDevicePublicKeyOutputs),
                Converter = (global::System.Text.Json.Serialization.JsonConverter<byte[]>)ExpandConverter(typeof(byte[]), new Base64UrlConverter(), options, true),
                Getter = static obj => ((global::Fido2NetLib.Objects.AuthenticationExtensionsDevicePublicKeyOutputs)obj).Signature,
                Setter = null,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Signature",
                JsonPropertyName = "signature"
            };
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);
            return properties;
        }

        /// <summary>
        /// Lists the constructor parameters in the order used by the parameterized creator above.
        /// Neither parameter is marked as having a default value. Name and Position here must stay
        /// in step with both the constructor and the casts on args.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] AuthenticationExtensionsDevicePublicKeyOutputsCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                // This name must match the "authenticatorOutput" JSON property so that the
                // serializer can bind the key to the constructor argument. "signature" below is
                // matched the same way.
                Name = "authenticatorOutput",
                ParameterType = typeof(byte[]),
                Position = 0,
                HasDefaultValue = false,
                DefaultValue = null
            },
            new()
            {
                Name = "signature",
                ParameterType = typeof(byte[]),
                Position = 1,
                HasDefaultValue = false,
                DefaultValue = null
            }
        };

        /// <summary>
        /// Caches the metadata for the large-blob inputs type with the same lazy ??= pattern as the
        /// other accessors, resolving through Options.GetTypeInfo on first access.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Fido2NetLib.Objects.AuthenticationExtensionsLargeBlobInputs> AuthenticationExtensionsLargeBlobInputs => _AuthenticationExtensionsLargeBlobInputs ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Fido2NetLib.Objects.AuthenticationExtensionsLargeBlobInputs>)Options.GetTypeInfo(typeof(global::Fido2NetLib.Objects.AuthenticationExtensionsLargeBlobInputs));
    }
}
