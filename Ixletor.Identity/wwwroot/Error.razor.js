// Error page: Ok (or Enter) goes back with a full page load, so that the login page runs its scripts.
const ok = document.getElementById('ok');
if (ok) {
    ok.setAttribute('data-enhance-nav', 'false');
    ok.focus();
    document.addEventListener('keydown', e => { if (e.key === 'Enter' && document.activeElement !== ok) ok.click(); });
}
