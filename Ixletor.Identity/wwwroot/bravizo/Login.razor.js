// Bravizo login page: a chosen login asks for its password (htmx event "userSelected" on #enterpassword).
function ShowEnterPassword() {
    const user = document.getElementById('userId');
    if (user && user.value) {
        htmx.trigger('#enterpassword', 'userSelected');
    }
}

function OnListBoxKey(listBox, event) {
    if (event.key === 'Enter') {
        event.preventDefault();
        ShowEnterPassword();
    }
}

// the password has been taken into the request: clear the field
function removePassword() {
    const password = document.getElementById('a');
    if (password) {
        password.value = '';
    }
}
