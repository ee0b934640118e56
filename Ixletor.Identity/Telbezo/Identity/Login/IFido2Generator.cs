using Fido2NetLib;
using Telbezo.Identity.Model;

namespace Telbezo.Identity.Login;

/// <summary>Assertion options and their verification for FIDO2 and U2F keys.</summary>
public interface IFido2Generator
{
    string GetAssertionOptions(U2FDevice[] devices);
    string GetAssertionOptions(Fido2Device[] devices);
    Task<(bool isValid, uint signatureCounter)> Verify(AuthenticatorAssertionRawResponse clientResponse, string optionsJson, U2FDevice u2FDevice);
    Task<(bool isValid, uint signatureCounter)> Verify(AuthenticatorAssertionRawResponse clientResponse, string optionsJson, Fido2Device device);
    /// <summary>Whether the options offered the credential with this id.</summary>
    bool IsOption(string optionsJson, byte[] id);
}
