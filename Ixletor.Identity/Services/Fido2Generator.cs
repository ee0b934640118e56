/*
 * Builds WebAuthn assertion options for a user's stored U2F or FIDO2 credentials, returns them as
 * JSON and later verifies the browser's answer against that same JSON. The caller keeps the JSON
 * between the two steps; Verify and IsOption deserialize it again through ParseOptionsJson, so the
 * challenge checked is the one that was issued. U2F public keys are stored raw, and
 * U2fConverterUtils turns them into the COSE key the library expects. Each Verify returns the new
 * signature counter for the caller to store.
 */
using System.Linq;
using Fido2NetLib;
using Fido2NetLib.Cbor;
using Fido2NetLib.Objects;
using Telbezo.Identity.Configuration;
using Telbezo.Identity.Model;
using Telbezo.Identity.Login;
using static Fido2NetLib.Objects.COSE;

namespace Ixletor.Identity.Services;

public class Fido2Generator : IFido2Generator
{
    private readonly IFido2 _fido2;
    private readonly FidoAppIdProvider _fidoAppIdProvider;

    public Fido2Generator(IFido2 fido2, FidoAppIdProvider fidoAppIdProvider)
    {
        _fido2 = fido2;
        _fidoAppIdProvider = fidoAppIdProvider;
    }

    /// <summary>
    /// The AppID extension lets keys that were registered under the U2F AppID answer a WebAuthn
    /// request.
    /// </summary>
    public string GetAssertionOptions(U2FDevice[] devices)
    {
        var extensions = new AuthenticationExtensionsClientInputs
        {
            AppID = _fidoAppIdProvider.FidoAppId
        };

        // The library creates the challenge inside these options, which is why the serialized
        // result has to come back unchanged to Verify.
        AssertionOptions options = _fido2.GetAssertionOptions(
                new GetAssertionOptionsParams
                {
                    AllowedCredentials = devices.Select(x => new PublicKeyCredentialDescriptor(x.KeyHandle)).ToArray(),
                    UserVerification = UserVerificationRequirement.Preferred,
                    Extensions = extensions
                }
            );

        return options.ToJson();
    }

    public string GetAssertionOptions(Fido2Device[] devices)
    {
        AssertionOptions options = _fido2.GetAssertionOptions(
                new GetAssertionOptionsParams
                {
                    AllowedCredentials = devices.Select(x => new PublicKeyCredentialDescriptor(x.CredentialId)).ToArray(),
                    UserVerification = UserVerificationRequirement.Preferred
                }
            );

        return options.ToJson();
    }

    public async Task<(bool isValid, uint signatureCounter)> Verify(AuthenticatorAssertionRawResponse clientResponse, string optionsJson, U2FDevice u2FDevice)
    {
        // Empty or missing options give an invalid result without calling the library.
        var originalOptions = ParseOptionsJson(optionsJson);
        if (originalOptions == null)
        {
            return (isValid: false, signatureCounter: 0);
        }

        // The stored raw U2F public key is rebuilt as a COSE key, because MakeAssertionAsync takes
        // the public key in that encoding.
        var cborPubKey = U2fConverterUtils.CreateFromU2fRegistrationData(u2FDevice.KeyHandle, u2FDevice.PublicKey);

        var res = await _fido2.MakeAssertionAsync(
            new MakeAssertionParams()
            {
                AssertionResponse = clientResponse,
                OriginalOptions = originalOptions,
                StoredPublicKey = cborPubKey.Encode(),
                StoredSignatureCounter = u2FDevice.CounterDevice,
                IsUserHandleOwnerOfCredentialIdCallback = (args, cancellationToken) => Task.FromResult(true)
            });

        // This line is reached only when MakeAssertionAsync returns. A failed check comes back as
        // an exception from the library, which LoginManager.FidoAuthenticateUser catches and turns
        // into a failed login.
        return (isValid: true, signatureCounter: res.SignCount);
    }

    public async Task<(bool isValid, uint signatureCounter)> Verify(AuthenticatorAssertionRawResponse clientResponse, string optionsJson, Fido2Device device)
    {

        var originalOptions = ParseOptionsJson(optionsJson);
        if (originalOptions == null)
        {
            return (isValid: false, signatureCounter: 0);
        }

        var res = await _fido2.MakeAssertionAsync(
            new MakeAssertionParams()
            {
                AssertionResponse = clientResponse,
                OriginalOptions = originalOptions,
                StoredPublicKey = device.PublicKey,
                StoredSignatureCounter = device.SignatureCounter,
                IsUserHandleOwnerOfCredentialIdCallback = (args, cancellationToken) =>
                {
                    // The user handle stored with the device must equal, byte for byte, the handle
                    // returned in the assertion.
                    return Task.FromResult(device.UserHandle.SequenceEqual(args.UserHandle));
                }
            }, CancellationToken.None);

        return (isValid: true, signatureCounter: res.SignCount);
    }

    /// <summary>
    /// Returns true when the credential id occurs among the options' allowed credentials. Empty
    /// options, as cached for a user without keys of that kind, always give false.
    /// </summary>
    public bool IsOption(string optionsJson, byte[] id)
    {
        var originalOptions = ParseOptionsJson(optionsJson);

        if (originalOptions != null)
        {
            if (originalOptions.AllowCredentials.Where(x => x.Id.SequenceEqual(id)).Any())
            {
                return true;
            }
        }

        return false;

    }

    public AssertionOptions? ParseOptionsJson(string json)
    {
        if (string.IsNullOrEmpty(json))
            return null;

        // A JSON literal null deserializes to null, while malformed JSON throws from the
        // serializer.
        return System.Text.Json.JsonSerializer.Deserialize<AssertionOptions>(json);
    }
}

public static class U2fConverterUtils
{
    /// <summary>
    /// Builds a COSE key map: label 1 is the key type (EC2), 3 the algorithm (ES256), -1 the curve,
    /// and -2 and -3 the X and Y coordinates.
    /// </summary>
    public static CborObject CreateFromU2fRegistrationData(byte[] keyHandleData, byte[] publicKeyData)
    {
        using var publicKey = ConvertPublicKey(publicKeyData);
        using var cngKey = new System.Security.Cryptography.ECDsaCng(publicKey);
        var cborObject = new CborMap();

        var keyType = KeyType.EC2;
        cborObject.Add(1, (int)keyType);
        cborObject.Add(3, -7); // The Fido spec says that this value MUST be -7 (PublicKeyCredentialParameters.Type: public-key, Alg: ES256)

        var cngParamaters = cngKey.ExportParameters(false);

        // The curve label is added only for P-256; for any other curve the map has no curve entry.
        if (cngParamaters.Curve.Oid.FriendlyName.Equals(System.Security.Cryptography.ECCurve.NamedCurves.nistP256.Oid.FriendlyName))
        {
            cborObject.Add(-1, 1);
        }

        cborObject.Add(-2, cngParamaters.Q.X!);
        cborObject.Add(-3, cngParamaters.Q.Y!);

        return cborObject;
    }

    public static System.Security.Cryptography.CngKey ConvertPublicKey(byte[] rawData)
    {
        // Only a 65-byte key is accepted; null or any other length throws.
        if (rawData == null || rawData.Length != 65)
        {
            throw new Exception();
        }

        // BCRYPT_ECDSA_PUBLIC_P256_MAGIC header
        byte[] cngHeader = [0x45, 0x43, 0x53, 0x31, 0x20, 0x00, 0x00, 0x00];

        // The blob is the 8-byte header followed by 64 bytes, 72 in all; the copy skips the first
        // byte of the raw key and takes the 64 coordinate bytes after it.
        byte[] eccPublicBlob = new byte[cngHeader.Length + 64];
        Array.Copy(cngHeader, 0, eccPublicBlob, 0, cngHeader.Length);
        Array.Copy(rawData, 1, eccPublicBlob, cngHeader.Length, 64);

        return System.Security.Cryptography.CngKey.Import(eccPublicBlob, System.Security.Cryptography.CngKeyBlobFormat.EccPublicBlob);
    }
}
