// Small DOM helpers the components call by element id or reference.
export function focusElement(id) {
    document.getElementById(id)?.focus();
}

export function scrollIntoView(id, block, behavior) {
    document.getElementById(id)?.scrollIntoView({ block, behavior });
}

// Keeps the browser's default action from the given keys only; the others, such as Tab, keep theirs.
export function preventKeys(element, keys) {
    element?.addEventListener('keydown', e => { if (keys.includes(e.key)) e.preventDefault(); });
}

export function isNearBottom(element, threshold) {
    return !!element && element.scrollHeight - element.scrollTop - element.clientHeight <= threshold;
}
