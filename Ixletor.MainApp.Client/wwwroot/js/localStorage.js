// the "LocalStorage" module of LocalStorageHelper ([JSImport] … "LocalStorage")
export function setLocalStorageValue(key, value) {
    localStorage.setItem(key, value);
}

export function getLocalStorageValue(key) {
    return localStorage.getItem(key) ?? "";
}
