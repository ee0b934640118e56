// navigator.credentials for WebAuthn.cs; byte fields travel as base64url as Fido2NetLib writes them.
const toBytes = s => Uint8Array.from(atob(s.replace(/-/g, '+').replace(/_/g, '/')), c => c.charCodeAt(0));
const toBase64Url = b => btoa(String.fromCharCode(...new Uint8Array(b))).replace(/\+/g, '-').replace(/\//g, '_').replace(/=+$/, '');

export function isWebAuthnSupported() {
    return !!window.PublicKeyCredential && !!navigator.credentials;
}

export async function verify(optionsJson) {
    const options = JSON.parse(optionsJson);
    options.challenge = toBytes(options.challenge);
    options.allowCredentials = (options.allowCredentials ?? []).map(c => ({ ...c, id: toBytes(c.id) }));
    const credential = await navigator.credentials.get({ publicKey: options });
    const response = credential.response;
    return JSON.stringify({
        id: credential.id,
        rawId: toBase64Url(credential.rawId),
        type: credential.type,
        response: {
            authenticatorData: toBase64Url(response.authenticatorData),
            clientDataJSON: toBase64Url(response.clientDataJSON),
            signature: toBase64Url(response.signature),
            userHandle: response.userHandle ? toBase64Url(response.userHandle) : null
        },
        clientExtensionResults: credential.getClientExtensionResults()
    });
}
