// td13 login: fills the tenant list of the entered user name (api13/Tenants) and enables the password field.
(function () {
    const username = document.getElementById('Username');
    const password = document.getElementById('Password');
    const submit = document.getElementById('submit');
    const tenants = document.getElementById('tenants');
    const blockTenants = document.getElementById('blockTenants');

    async function loadTenants() {
        const response = await fetch('api13/Tenants?username=' + encodeURIComponent(username.value));
        const names = response.ok ? await response.json() : [];
        const choose = names.length > 1;
        tenants.replaceChildren(...(choose ? [new Option('', '')] : []), ...names.map(n => new Option(n, n)));
        tenants.hidden = !choose;
        blockTenants.classList.toggle('hidden', !choose);
        password.readOnly = names.length === 0;
        submit.disabled = names.length === 0;
        if (names.length !== 0) {
            password.focus();
        }
    }

    username.addEventListener('change', loadTenants);
    if (username.value) {
        loadTenants();
    }
})();
