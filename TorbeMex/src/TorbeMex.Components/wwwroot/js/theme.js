// Stores the theme of the TorbeMex ThemeService in localStorage and applies it to <html>.
// "theme" is the key the client's galvotra.js reads for dark mode, so both agree.
const keys = { dark: "theme", primary: "theme-primary", base: "theme-base", radius: "theme-radius" };

function apply(theme) {
    const html = document.documentElement;
    if (theme.dark != null) html.classList.toggle("dark", theme.dark === "dark");
    if (theme.primary != null) html.dataset.primaryColor = theme.primary;
    if (theme.base != null) html.dataset.baseColor = theme.base;
    if (theme.radius != null) html.style.setProperty("--radius", theme.radius + "rem");
}

export function load() {
    const theme = {};
    for (const name in keys) theme[name] = localStorage.getItem(keys[name]);
    apply(theme);
    return theme;
}

export function set(name, value) {
    localStorage.setItem(keys[name], value);
    apply({ [name]: value });
}
