// td13 second factor: runs the WebAuthn ceremony with the page's assertion options and posts the answer.
(function () {
    const fromB64Url = s => Uint8Array.from(atob(s.replace(/-/g, '+').replace(/_/g, '/')), c => c.charCodeAt(0));
    const toB64Url = b => btoa(String.fromCharCode(...new Uint8Array(b))).replace(/\+/g, '-').replace(/\//g, '_').replace(/=+$/, '');

    function post(answer) {
        document.getElementById('FidoResponse').value = answer;
        document.getElementById('SignResponse').submit();
    }

    async function start(optionsId) {
        const options = JSON.parse(atob(document.getElementById(optionsId).textContent.trim()));
        options.challenge = fromB64Url(options.challenge);
        options.allowCredentials = (options.allowCredentials || []).map(c => ({ ...c, id: fromB64Url(c.id) }));
        try {
            const credential = await navigator.credentials.get({ publicKey: options });
            const r = credential.response;
            post(btoa(JSON.stringify({
                id: credential.id,
                rawId: toB64Url(credential.rawId),
                type: credential.type,
                response: {
                    authenticatorData: toB64Url(r.authenticatorData),
                    signature: toB64Url(r.signature),
                    clientDataJSON: toB64Url(r.clientDataJSON),
                    userHandle: r.userHandle ? toB64Url(r.userHandle) : null
                },
                clientExtensionResults: credential.getClientExtensionResults()
            })));
        } catch (e) {
            const error = document.getElementById('error');
            error.textContent = e.message;
            error.classList.remove('hidden');
        }
    }

    document.getElementById('startUtf')?.addEventListener('click', () => start('assertionOptionsU2f'));
    document.getElementById('startFido2')?.addEventListener('click', () => start('assertionOptionsFido2'));
    document.getElementById('cancel').addEventListener('click', () => {
        if (document.getElementById('FidoResponse')) {
            post('cancelled');
        } else {
            document.getElementById('otp').value = 'cancelled';
            document.getElementById('OTPResponse').submit();
        }
    });
})();
