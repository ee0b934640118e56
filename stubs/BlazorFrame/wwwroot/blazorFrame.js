// Stand-in for the BlazorFrame library (not served): the message channel between the page and its <iframe>.
export function attach(frame, dotnet) {
    const onMessage = e => {
        if (e.source !== frame.contentWindow) return;
        dotnet.invokeMethodAsync('Receive', e.origin, typeof e.data === 'string' ? e.data : JSON.stringify(e.data));
    };
    const onLoad = () => {
        let url;
        try { url = frame.contentWindow.location.href; } catch { url = frame.src; } // cross-origin: the last src
        dotnet.invokeMethodAsync('Navigated', url);
    };
    window.addEventListener('message', onMessage);
    frame.addEventListener('load', onLoad);
    return {
        send: (message, origin) => frame.contentWindow?.postMessage(message, origin || '*'),
        detach: () => { window.removeEventListener('message', onMessage); frame.removeEventListener('load', onLoad); }
    };
}
