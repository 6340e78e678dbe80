// Small DOM helpers the components call by element id or reference.
export function focusElement(id) {
    document.getElementById(id)?.focus();
}

export function scrollIntoView(id, block, behavior) {
    document.getElementById(id)?.scrollIntoView({ block, behavior });
}

export function isNearBottom(element, threshold) {
    return !!element && element.scrollHeight - element.scrollTop - element.clientHeight <= threshold;
}
