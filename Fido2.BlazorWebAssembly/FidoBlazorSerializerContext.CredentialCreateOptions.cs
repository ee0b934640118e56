/*
 * Supplies System.Text.Json metadata for CredentialCreateOptions and three of the types it refers
 * to. Each member is read and written through static lambdas rather than found by reflection. Each
 * public accessor asks Options.GetTypeInfo for its type and caches the result in a field. The
 * matching Create_ method first defers to any converter the options already hold for that type,
 * and only otherwise builds object or value metadata. Object metadata gets its property list
 * lazily: the PropInit methods run only when the serializer first needs the properties, using the
 * options captured at creation. Byte arrays are routed through Base64UrlConverter, and the
 * attestation enum through FidoEnumConverter.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace Fido2.BlazorWebAssembly
{
    public partial class FidoBlazorSerializerContext : JsonSerializerContext, IJsonTypeInfoResolver
    {
        /// <summary>
        /// Builds one descriptor per serialized property of CredentialCreateOptions, mapping each
        /// CLR name to its camelCase JSON name. The slot order here is the order the properties are
        /// written.
        /// </summary>
        private static JsonPropertyInfo[] CredentialCreateOptionsPropInit(JsonSerializerOptions options)
        {
            // Ten slots match info0 through info9; adding a property without enlarging this array
            // throws IndexOutOfRangeException at the new assignment.
            var properties = new JsonPropertyInfo[10];

            // A null Converter means the converter comes from the options' metadata for
            // PublicKeyCredentialRpEntity rather than being fixed on this property.
            var info0 = new JsonPropertyInfoValues<global::Fido2NetLib.PublicKeyCredentialRpEntity?>
            {
                // These flags describe a public, non-virtual property, so the serializer treats it
                // as an ordinary member and needs no JsonInclude to see it.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Fido2NetLib.CredentialCreateOptions),
                Converter = null,
                Getter = static obj => ((global::Fido2NetLib.CredentialCreateOptions)obj).Rp,
                Setter = static (obj, value) => ((global::Fido2NetLib.CredentialCreateOptions)obj).Rp = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Rp",
                JsonPropertyName = "rp"
            };
            // CreatePropertyInfo binds the descriptor to these options, so naming and number
            // settings resolve against the same options instance.
            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);

            // The user entity is read and written through the Fido2User metadata built further
            // down in this class, reached because no converter is fixed here.
            var info1 = new JsonPropertyInfoValues<global::Fido2NetLib.Fido2User?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Fido2NetLib.CredentialCreateOptions),
                Converter = null,
                Getter = static obj => ((global::Fido2NetLib.CredentialCreateOptions)obj).User,
                Setter = static (obj, value) => ((global::Fido2NetLib.CredentialCreateOptions)obj).User = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "User",
                JsonPropertyName = "user"
            };
            // Fills slot 1; the index must stay distinct from every other slot.
            properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);

            var info2 = new JsonPropertyInfoValues<byte[]>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Fido2NetLib.CredentialCreateOptions),
                Converter = (JsonConverter<byte[]>)ExpandConverter(typeof(byte[]), new global::Fido2NetLib.Base64UrlConverter(), options, true),
                Getter = static obj => ((global::Fido2NetLib.CredentialCreateOptions)obj).Challenge,
                Setter = static (obj, value) => ((global::Fido2NetLib.CredentialCreateOptions)obj).Challenge = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Challenge",
                JsonPropertyName = "challenge"
            };
            // Challenge uses a fixed Base64UrlConverter wrapped by ExpandConverter instead of the
            // default byte[] handling, so its JSON form is whatever that converter writes and
            // reads.
            properties[2] = JsonMetadataServices.CreatePropertyInfo(options, info2);

            // The list itself has no fixed converter; each PubKeyCredParam element is handled by
            // the options' metadata for that type.
            var info3 = new JsonPropertyInfoValues<List<global::Fido2NetLib.PubKeyCredParam>?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Fido2NetLib.CredentialCreateOptions),
                Converter = null,
                Getter = static obj => ((global::Fido2NetLib.CredentialCreateOptions)obj).PubKeyCredParams,
                Setter = static (obj, value) => ((global::Fido2NetLib.CredentialCreateOptions)obj).PubKeyCredParams = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "PubKeyCredParams",
                JsonPropertyName = "pubKeyCredParams"
            };
            // The setter assigns whatever list is read, including null from a JSON null; the !
            // only silences the nullable warning.
            properties[3] = JsonMetadataServices.CreatePropertyInfo(options, info3);

            // Timeout is a ulong value, so its setter needs no null-forgiving operator.
            // NumberHandling default defers to the options' number handling.
            var info4 = new JsonPropertyInfoValues<ulong>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Fido2NetLib.CredentialCreateOptions),
                Converter = null,
                Getter = static obj => ((global::Fido2NetLib.CredentialCreateOptions)obj).Timeout,
                Setter = static (obj, value) => ((global::Fido2NetLib.CredentialCreateOptions)obj).Timeout = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Timeout",
                JsonPropertyName = "timeout"
            };
            // Fills slot 4, the only numeric property in this set.
            properties[4] = JsonMetadataServices.CreatePropertyInfo(options, info4);

            // No converter is fixed here, so the enum resolves to the
            // AttestationConveyancePreference metadata below, which applies FidoEnumConverter.
            var info5 = new JsonPropertyInfoValues<global::Fido2NetLib.Objects.AttestationConveyancePreference>
            {
                // Assigned directly with no cast beyond the owner type; an unknown enum text fails
                // inside the enum converter, not here.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Fido2NetLib.CredentialCreateOptions),
                Converter = null,
                Getter = static obj => ((global::Fido2NetLib.CredentialCreateOptions)obj).Attestation,
                Setter = static (obj, value) => ((global::Fido2NetLib.CredentialCreateOptions)obj).Attestation = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Attestation",
                JsonPropertyName = "attestation"
            };
            // Fills slot 5.
            properties[5] = JsonMetadataServices.CreatePropertyInfo(options, info5);

            // AuthenticatorSelection's setter has no ! because the property accepts null; a JSON
            // null leaves it null.
            var info6 = new JsonPropertyInfoValues<global::Fido2NetLib.AuthenticatorSelection?>
            {
                // Same flag set as the other properties; only the type and accessor differ.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Fido2NetLib.CredentialCreateOptions),
                Converter = null,
                Getter = static obj => ((global::Fido2NetLib.CredentialCreateOptions)obj).AuthenticatorSelection,
                Setter = static (obj, value) => ((global::Fido2NetLib.CredentialCreateOptions)obj).AuthenticatorSelection = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "AuthenticatorSelection",
                JsonPropertyName = "authenticatorSelection"
            };
            // Fills slot 6.
            properties[6] = JsonMetadataServices.CreatePropertyInfo(options, info6);

            // WhenWritingNull drops "hints" from the output when the list is null; an empty list
            // is still written as an empty array.
            var info7 = new JsonPropertyInfoValues<global::System.Collections.Generic.IReadOnlyList<global::Fido2NetLib.Objects.PublicKeyCredentialHint>?>
            {
                // Reading still accepts a present hints value; the ignore condition affects only
                // writing.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Fido2NetLib.CredentialCreateOptions),
                Converter = null,
                Getter = static obj => ((global::Fido2NetLib.CredentialCreateOptions)obj).Hints,
                Setter = static (obj, value) => ((global::Fido2NetLib.CredentialCreateOptions)obj).Hints = value!,
                IgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Hints",
                JsonPropertyName = "hints"
            };
            // Fills slot 7.
            properties[7] = JsonMetadataServices.CreatePropertyInfo(options, info7);

            // ExcludeCredentials keeps the default ignore condition, so a null value is written as
            // "excludeCredentials": null rather than omitted.
            var info8 = new JsonPropertyInfoValues<global::System.Collections.Generic.IReadOnlyList<global::Fido2NetLib.Objects.PublicKeyCredentialDescriptor>?>
            {
                // Elements are handled by the options' metadata for PublicKeyCredentialDescriptor.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Fido2NetLib.CredentialCreateOptions),
                Converter = null,
                Getter = static obj => ((global::Fido2NetLib.CredentialCreateOptions)obj).ExcludeCredentials,
                Setter = static (obj, value) => ((global::Fido2NetLib.CredentialCreateOptions)obj).ExcludeCredentials = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "ExcludeCredentials",
                JsonPropertyName = "excludeCredentials"
            };
            // Fills slot 8.
            properties[8] = JsonMetadataServices.CreatePropertyInfo(options, info8);

            // Extensions is also omitted when null, so output carries an "extensions" key only
            // when inputs were set.
            var info9 = new JsonPropertyInfoValues<global::Fido2NetLib.Objects.AuthenticationExtensionsClientInputs?>
            {
                // The read side goes through the AuthenticationExtensionsClientInputs metadata
                // built at the end of this class.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Fido2NetLib.CredentialCreateOptions),
                Converter = null,
                Getter = static obj => ((global::Fido2NetLib.CredentialCreateOptions)obj).Extensions,
                Setter = static (obj, value) => ((global::Fido2NetLib.CredentialCreateOptions)obj).Extensions = value,
                IgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Extensions",
                JsonPropertyName = "extensions"
            };
            // Fills the last slot, 9; every slot from 0 to 9 is now set.
            properties[9] = JsonMetadataServices.CreatePropertyInfo(options, info9);

            // The caller receives the array and owns it from here.
            return properties;
        }

        /// <summary>
        /// Lazily resolves and caches Fido2User metadata. The ??= means GetTypeInfo is called only
        /// while the cached field is still null.
        /// </summary>
        public JsonTypeInfo<global::Fido2NetLib.Fido2User> Fido2User
        {
            // The cast holds because the options return the metadata registered for Fido2User.
            get => _Fido2User ??= (JsonTypeInfo<global::Fido2NetLib.Fido2User>)Options.GetTypeInfo(typeof(global::Fido2NetLib.Fido2User));
        }

        /// <summary>
        /// Produces Fido2User metadata for the given options.
        /// </summary>
        private JsonTypeInfo<global::Fido2NetLib.Fido2User> Create_Fido2User(JsonSerializerOptions options)
        {
            // When the options already carry a converter for Fido2User, that metadata is used as
            // is and the object description below is skipped.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Fido2NetLib.Fido2User>(options, out JsonTypeInfo<global::Fido2NetLib.Fido2User> jsonTypeInfo))
            {
                // Describes Fido2User as a plain object with a parameterless constructor and
                // settable properties.
                var objectInfo = new JsonObjectInfoValues<global::Fido2NetLib.Fido2User>
                {
                    // Instances are created empty and filled through the property setters as JSON
                    // members are read.
                    ObjectCreator = static () => new global::Fido2NetLib.Fido2User(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => Fido2UserPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    SerializeHandler = null
                };

                // CreateObjectInfo ties the description to these options.
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                // Clears any type-level number handling, leaving it to the options.
                jsonTypeInfo.NumberHandling = default;
            }

            // Runs on both paths, so converter-based metadata is also marked as produced by this
            // context.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Builds the three Fido2User property descriptors: name, id and displayName, written in
        /// that order.
        /// </summary>
        private static JsonPropertyInfo[] Fido2UserPropInit(JsonSerializerOptions options)
        {
            // Three slots match info0 through info2.
            var properties = new JsonPropertyInfo[3];

            // A null Name is written as JSON null, since no ignore condition is set.
            var info0 = new JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Fido2NetLib.Fido2User),
                Converter = null,
                Getter = static obj => ((global::Fido2NetLib.Fido2User)obj).Name,
                Setter = static (obj, value) => ((global::Fido2NetLib.Fido2User)obj).Name = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Name",
                JsonPropertyName = "name"
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);

            // Id uses the same Base64UrlConverter as the challenge. The cast is to the nullable
            // form because the property is declared byte[]?.
            var info1 = new JsonPropertyInfoValues<byte[]?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Fido2NetLib.Fido2User),
                Converter = (JsonConverter<byte[]?>)ExpandConverter(typeof(byte[]), new global::Fido2NetLib.Base64UrlConverter(), options, true),
                Getter = static obj => ((global::Fido2NetLib.Fido2User)obj).Id,
                Setter = static (obj, value) => ((global::Fido2NetLib.Fido2User)obj).Id = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Id",
                JsonPropertyName = "id"
            };
            // Fills slot 1.
            properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);

            // DisplayName is a string read and written with the options' string converter.
            var info2 = new JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Fido2NetLib.Fido2User),
                Converter = null,
                Getter = static obj => ((global::Fido2NetLib.Fido2User)obj).DisplayName,
                Setter = static (obj, value) => ((global::Fido2NetLib.Fido2User)obj).DisplayName = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "DisplayName",
                JsonPropertyName = "displayName"
            };
            // Fills the last slot.
            properties[2] = JsonMetadataServices.CreatePropertyInfo(options, info2);

            // The array is returned to the serializer's lazy initializer.
            return properties;
        }

        /// <summary>
        /// Lazily resolves and caches enum metadata used by the attestation property.
        /// </summary>
        public JsonTypeInfo<global::Fido2NetLib.Objects.AttestationConveyancePreference> AttestationConveyancePreference
        {
            // Cached after the first successful lookup.
            get => _AttestationConveyancePreference ??= (JsonTypeInfo<global::Fido2NetLib.Objects.AttestationConveyancePreference>)Options.GetTypeInfo(typeof(global::Fido2NetLib.Objects.AttestationConveyancePreference));
        }

        /// <summary>
        /// Builds value metadata for the enum, treated as a single JSON value rather than an
        /// object.
        /// </summary>
        private JsonTypeInfo<global::Fido2NetLib.Objects.AttestationConveyancePreference> Create_AttestationConveyancePreference(JsonSerializerOptions options)
        {
            // A converter already present in the options takes precedence over FidoEnumConverter.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Fido2NetLib.Objects.AttestationConveyancePreference>(options, out JsonTypeInfo<global::Fido2NetLib.Objects.AttestationConveyancePreference> jsonTypeInfo))
            {
                // ExpandConverter adapts a new FidoEnumConverter instance to the enum type under
                // these options.
                JsonConverter converter = ExpandConverter(typeof(global::Fido2NetLib.Objects.AttestationConveyancePreference), new global::Fido2NetLib.FidoEnumConverter<global::Fido2NetLib.Objects.AttestationConveyancePreference>(), options, true);
                // CreateValueInfo wraps that converter with no property list.
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<global::Fido2NetLib.Objects.AttestationConveyancePreference>(options, converter);
            }

            // Marks this context as the source, as for Fido2User.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Lazily resolves and caches metadata for the extension inputs.
        /// </summary>
        public JsonTypeInfo<global::Fido2NetLib.Objects.AuthenticationExtensionsClientInputs> AuthenticationExtensionsClientInputs
        {
            // Same caching pattern as the other accessors.
            get => _AuthenticationExtensionsClientInputs ??= (JsonTypeInfo<global::Fido2NetLib.Objects.AuthenticationExtensionsClientInputs>)Options.GetTypeInfo(typeof(global::Fido2NetLib.Objects.AuthenticationExtensionsClientInputs));
        }

        /// <summary>
        /// Builds object metadata for the extension inputs, or reuses a converter the options
        /// supply.
        /// </summary>
        private JsonTypeInfo<global::Fido2NetLib.Objects.AuthenticationExtensionsClientInputs> Create_AuthenticationExtensionsClientInputs(JsonSerializerOptions options)
        {
            // If a converter is found, jsonTypeInfo comes from it and the block is skipped.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Fido2NetLib.Objects.AuthenticationExtensionsClientInputs>(options, out JsonTypeInfo<global::Fido2NetLib.Objects.AuthenticationExtensionsClientInputs> jsonTypeInfo))
            {
                // Extension inputs are created with the parameterless constructor and populated
                // through setters.
                var objectInfo = new JsonObjectInfoValues<global::Fido2NetLib.Objects.AuthenticationExtensionsClientInputs>
                {
                    // A fresh empty instance is created for each JSON object read.
                    ObjectCreator = static () => new global::Fido2NetLib.Objects.AuthenticationExtensionsClientInputs(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => AuthenticationExtensionsClientInputsPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    SerializeHandler = null
                };

                // AuthenticationExtensionsClientInputsPropInit is called lazily from the
                // initializer above, with the captured options.
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                // Number handling again defers to the options.
                jsonTypeInfo.NumberHandling = default;
            }

            // Set last so both branches return metadata tied to this context.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
