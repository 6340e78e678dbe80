// Moves portalled content out of the page's layout, and locks the body's scrolling while modal
// content is open.
let locks = 0;
let savedOverflow = '';

export function portal(element, container) {
    ((container && document.querySelector(container)) || document.body).appendChild(element);
}

// Blazor removes a moved element itself only while its own parent is still there.
export function remove(element) {
    element?.remove();
}

// Returns the function that releases this lock (called through "apply"); the body scrolls again
// once every lock is released.
export function lockBodyScroll() {
    if (locks++ === 0) {
        savedOverflow = document.body.style.overflow;
        document.body.style.overflow = 'hidden';
    }
    let released = false;
    return () => {
        if (released) return;
        released = true;
        if (--locks === 0) document.body.style.overflow = savedOverflow;
    };
}
