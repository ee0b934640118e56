/*
 * Supplies System.Text.Json metadata for the Fido2NetLib types that the Login component
 * serializes, describing each type's shape explicitly. Fido2User is mapped property by property,
 * with cast-based getters and setters and camelCase JSON names. The public JsonTypeInfo properties
 * look up each type's info through Options on first use and keep it in a backing field. The
 * Create_ methods build that info, and each defers to a converter already registered on the
 * options before falling back to the Fido2NetLib converter or object description given here.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using Microsoft.AspNetCore.Components;

namespace Ixletor.Identity.Client.Pages;

public partial class Login : ComponentBase
{
	private partial class OwnSerializerContext : JsonSerializerContext, IJsonTypeInfoResolver
	{
		/// <summary>
		/// Returns exactly three entries, in the order Name, Id, DisplayName. Each getter and
		/// setter casts the boxed instance to Fido2User, so handing them any other object throws
		/// InvalidCastException.
		/// </summary>
		private static JsonPropertyInfo[] Fido2UserPropInit(JsonSerializerOptions options)
		{
			// Name has no converter of its own and is written under the JSON key "name", so the
			// options' ordinary string handling applies, including for null.
			JsonPropertyInfoValues<string> obj = new JsonPropertyInfoValues<string>
			{
				IsProperty = true,
				IsPublic = true,
				IsVirtual = false,
				DeclaringType = typeof(global::Fido2NetLib.Fido2User),
				Converter = null,
				Getter = delegate(object obj)
				{
					global::Fido2NetLib.Fido2User obj2 = (global::Fido2NetLib.Fido2User)obj;
					return obj2.Name;
				},
				Setter = delegate(object obj, string value)
				{
					global::Fido2NetLib.Fido2User obj2 = (global::Fido2NetLib.Fido2User)obj;
					obj2.Name = value;
				},
				IgnoreCondition = null,
				HasJsonInclude = false,
				IsExtensionData = false,
				NumberHandling = null,
				PropertyName = "Name",
				JsonPropertyName = "name",
				AttributeProviderFactory = () => typeof(global::Fido2NetLib.Fido2User).GetProperty("Name", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null)
			};
			// Id is a byte array routed through Fido2NetLib's Base64UrlConverter rather than the
			// default byte[] handling. The expanded converter is cast to JsonConverter<byte[]>, so
			// that cast fails if a converter for a different type comes back.
			JsonPropertyInfoValues<byte[]> obj2 = new JsonPropertyInfoValues<byte[]>
			{
				IsProperty = true,
				IsPublic = true,
				IsVirtual = false,
				DeclaringType = typeof(global::Fido2NetLib.Fido2User),
				Converter = (JsonConverter<byte[]>)(object)ExpandConverter(typeof(byte[]), new global::Fido2NetLib.Base64UrlConverter(), options, true),
				Getter = delegate(object obj)
				{
					global::Fido2NetLib.Fido2User obj3 = (global::Fido2NetLib.Fido2User)obj;
					return obj3.Id;
				},
				Setter = delegate(object obj, byte[] value)
				{
					global::Fido2NetLib.Fido2User obj3 = (global::Fido2NetLib.Fido2User)obj;
					obj3.Id = value;
				},
				IgnoreCondition = null,
				HasJsonInclude = false,
				IsExtensionData = false,
				NumberHandling = null,
				PropertyName = "Id",
				JsonPropertyName = "id",
				AttributeProviderFactory = () => typeof(global::Fido2NetLib.Fido2User).GetProperty("Id", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(byte[]), global::System.Array.Empty<global::System.Type>(), null)
			};
			// DisplayName follows the same pattern as Name and is written under the JSON key
			// "displayName".
			JsonPropertyInfoValues<string> obj3 = new JsonPropertyInfoValues<string>
			{
				IsProperty = true,
				IsPublic = true,
				IsVirtual = false,
				DeclaringType = typeof(global::Fido2NetLib.Fido2User),
				Converter = null,
				Getter = delegate(object obj)
				{
					global::Fido2NetLib.Fido2User obj4 = (global::Fido2NetLib.Fido2User)obj;
					return obj4.DisplayName;
				},
				Setter = delegate(object obj, string value)
				{
					global::Fido2NetLib.Fido2User obj4 = (global::Fido2NetLib.Fido2User)obj;
					obj4.DisplayName = value;
				},
				IgnoreCondition = null,
				HasJsonInclude = false,
				IsExtensionData = false,
				NumberHandling = null,
				PropertyName = "DisplayName",
				JsonPropertyName = "displayName",
				AttributeProviderFactory = () => typeof(global::Fido2NetLib.Fido2User).GetProperty("DisplayName", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null)
			};
			// The array slots mirror the value bags above. CreatePropertyInfo binds each bag to
			// the same options instance that was passed in.
			JsonPropertyInfo[] array2 = new JsonPropertyInfo[3];
			array2[0] = JsonMetadataServices.CreatePropertyInfo<string>(options, obj);
			array2[1] = JsonMetadataServices.CreatePropertyInfo<byte[]>(options, obj2);
			array2[2] = JsonMetadataServices.CreatePropertyInfo<string>(options, obj3);
			return array2;
		}

		/// <summary>
		/// The ??= means only the first read asks Options.GetTypeInfo, and later reads return the
		/// cached field. The cast goes through object because GetTypeInfo returns the non-generic
		/// JsonTypeInfo.
		/// </summary>
		public JsonTypeInfo<global::Fido2NetLib.Objects.AttestationConveyancePreference> AttestationConveyancePreference
		{
			get
			{
				return _AttestationConveyancePreference ??= (JsonTypeInfo<global::Fido2NetLib.Objects.AttestationConveyancePreference>)(object)Options.GetTypeInfo(typeof(global::Fido2NetLib.Objects.AttestationConveyancePreference));
			}
		}

		/// <summary>
		/// A converter for the enum already present on the options takes precedence. Only when none
		/// is found is FidoEnumConverter used, and the enum is then described as a plain value with
		/// no properties.
		/// </summary>
		private JsonTypeInfo<global::Fido2NetLib.Objects.AttestationConveyancePreference> Create_AttestationConveyancePreference(JsonSerializerOptions options)
		{
			if (!TryGetTypeInfoForRuntimeCustomConverter<global::Fido2NetLib.Objects.AttestationConveyancePreference>(options, out JsonTypeInfo<global::Fido2NetLib.Objects.AttestationConveyancePreference> jsonTypeInfo))
			{
				JsonConverter jsonConverter = ExpandConverter(typeof(global::Fido2NetLib.Objects.AttestationConveyancePreference), new global::Fido2NetLib.FidoEnumConverter<global::Fido2NetLib.Objects.AttestationConveyancePreference>(), options, true);
				jsonTypeInfo = JsonMetadataServices.CreateValueInfo<global::Fido2NetLib.Objects.AttestationConveyancePreference>(options, jsonConverter);
			}
			// Assigned on both branches, so the returned info records this context as its source
			// even when the options supplied the converter.
			jsonTypeInfo.OriginatingResolver = this;
			return jsonTypeInfo;
		}

		/// <summary>
		/// Uses the same lazy, cached lookup as AttestationConveyancePreference, backed by
		/// _AuthenticationExtensionsClientInputs.
		/// </summary>
		public JsonTypeInfo<global::Fido2NetLib.Objects.AuthenticationExtensionsClientInputs> AuthenticationExtensionsClientInputs
		{
			get
			{
				return _AuthenticationExtensionsClientInputs ??= (JsonTypeInfo<global::Fido2NetLib.Objects.AuthenticationExtensionsClientInputs>)(object)Options.GetTypeInfo(typeof(global::Fido2NetLib.Objects.AuthenticationExtensionsClientInputs));
			}
		}

		/// <summary>
		/// Unless the options already hold a converter for this type, the type is described as an
		/// object built with its parameterless constructor. Its properties come from
		/// AuthenticationExtensionsClientInputsPropInit using the captured options, and the context
		/// argument passed to the initializer is ignored. Because SerializeHandler is null, writing
		/// goes through the property metadata rather than a dedicated handler.
		/// </summary>
		private JsonTypeInfo<global::Fido2NetLib.Objects.AuthenticationExtensionsClientInputs> Create_AuthenticationExtensionsClientInputs(JsonSerializerOptions options)
		{
			if (!TryGetTypeInfoForRuntimeCustomConverter<global::Fido2NetLib.Objects.AuthenticationExtensionsClientInputs>(options, out JsonTypeInfo<global::Fido2NetLib.Objects.AuthenticationExtensionsClientInputs> jsonTypeInfo))
			{
				JsonObjectInfoValues<global::Fido2NetLib.Objects.AuthenticationExtensionsClientInputs> jsonObjectInfoValues = new JsonObjectInfoValues<global::Fido2NetLib.Objects.AuthenticationExtensionsClientInputs>
				{
					ObjectCreator = () => new global::Fido2NetLib.Objects.AuthenticationExtensionsClientInputs(),
					ObjectWithParameterizedConstructorCreator = null,
					PropertyMetadataInitializer = (JsonSerializerContext _) => AuthenticationExtensionsClientInputsPropInit(options),
					ConstructorParameterMetadataInitializer = null,
					ConstructorAttributeProviderFactory = () => typeof(global::Fido2NetLib.Objects.AuthenticationExtensionsClientInputs).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, global::System.Array.Empty<global::System.Type>(), null),
					SerializeHandler = null
				};
				jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, jsonObjectInfoValues);
				// A null NumberHandling sets no per-type override, so number handling comes from
				// the options.
				jsonTypeInfo.NumberHandling = null;
			}
			// Set after either branch, as in Create_AttestationConveyancePreference.
			jsonTypeInfo.OriginatingResolver = this;
			return jsonTypeInfo;
		}
	}
}
