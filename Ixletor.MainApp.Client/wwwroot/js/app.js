// closes the navigation drawer (nav-drawer) once a view or area is picked in it
document.addEventListener("click", e => {
    const toggle = document.getElementById("nav-drawer");
    if (toggle?.checked && e.target.closest(".drawer-side .menu button")) toggle.checked = false;
});
