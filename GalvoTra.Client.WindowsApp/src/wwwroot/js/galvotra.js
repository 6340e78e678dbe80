// The client's page functions, called from the Settings page through JS interop.
window.galvotra = {
    localStorageGet: (key) => localStorage.getItem(key),
    localStorageSet: (key, value) => localStorage.setItem(key, value),
    setDarkMode: (isDark) => document.documentElement.classList.toggle("dark", isDark),
};
// The stored theme is applied before the page renders, so a dark page never flashes light.
galvotra.setDarkMode(galvotra.localStorageGet("theme") === "dark");
