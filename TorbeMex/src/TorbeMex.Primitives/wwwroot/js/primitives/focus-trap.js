// Keeps Tab and Shift+Tab inside a container. Traps stack: only the newest one acts, and
// releasing it hands focus back to the element that had it before.
const focusable = 'a[href], button:not([disabled]), input:not([disabled]):not([type="hidden"]), select:not([disabled]), textarea:not([disabled]), [contenteditable="true"], [tabindex]:not([tabindex="-1"])';
const traps = [];

function items(container) {
    return [...container.querySelectorAll(focusable)].filter(el => el.getClientRects().length > 0);
}

function onKeyDown(e) {
    const container = traps[traps.length - 1];
    if (e.key !== 'Tab' || !container) return;
    const list = items(container);
    if (list.length === 0) {
        e.preventDefault();
        container.focus();
        return;
    }
    const first = list[0], last = list[list.length - 1], active = document.activeElement;
    if (e.shiftKey && (active === first || !container.contains(active))) {
        e.preventDefault();
        last.focus();
    } else if (!e.shiftKey && (active === last || !container.contains(active))) {
        e.preventDefault();
        first.focus();
    }
}

function onFocusIn(e) {
    const container = traps[traps.length - 1];
    if (container && !container.contains(e.target)) (items(container)[0] ?? container).focus();
}

export function trapFocus(container, initialFocus, initialElement) {
    const previous = document.activeElement;
    if (traps.length === 0) {
        document.addEventListener('keydown', onKeyDown, true);
        document.addEventListener('focusin', onFocusIn);
    }
    traps.push(container);
    if (initialFocus !== 'None') {
        const list = items(container);
        const target = initialFocus === 'Element' ? initialElement
            : initialFocus === 'LastFocusable' ? list[list.length - 1] : list[0];
        (target ?? container).focus();
    }

    return () => {
        const index = traps.lastIndexOf(container);
        if (index < 0) return;
        traps.splice(index, 1);
        if (traps.length === 0) {
            document.removeEventListener('keydown', onKeyDown, true);
            document.removeEventListener('focusin', onFocusIn);
        }
        if (previous && previous.isConnected) previous.focus();
    };
}
