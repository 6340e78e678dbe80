// Keyboard handling for the NavigationMenu: arrow keys inside an open panel, Escape back to .NET.

export { preventKeys } from '../../TorbeMex.Primitives/js/primitives/element-utils.js';

const focusableSelector = 'a[href], button:not([disabled]), [role="menuitem"], [tabindex]:not([tabindex="-1"])';

function items(el) {
    return Array.from(el.querySelectorAll(focusableSelector));
}

// ArrowDown/ArrowUp move focus through the panel's links (wrapping); Escape calls HandleEscapeKey.
export function setupKeyboardNavigation(el, dotNetRef) {
    const onKeyDown = e => {
        if (e.key === 'Escape') {
            e.preventDefault();
            dotNetRef.invokeMethodAsync('HandleEscapeKey');
            return;
        }
        const step = e.key === 'ArrowDown' ? 1 : e.key === 'ArrowUp' ? -1 : 0;
        const list = items(el);
        if (!step || list.length === 0) return;
        e.preventDefault();
        const index = list.indexOf(document.activeElement);
        const next = index < 0 ? (step > 0 ? 0 : list.length - 1) : (index + step + list.length) % list.length;
        list[next].focus();
    };
    el.addEventListener('keydown', onKeyDown);
    return { dispose: () => el.removeEventListener('keydown', onKeyDown) };
}

// Focuses the panel's first link, or the panel itself when it has none; a panel no longer in the
// page (its reference resolves to null) is skipped.
export function navigateFirst(el) {
    if (el) (items(el)[0] ?? el).focus();
}

export function focusElement(elRef) {
    elRef?.focus();
}
