// Pointer dragging for the colour picker's area and sliders; positions go back to .NET as fractions 0..1.
const pickers = new Map();

function track(id, element, report) {
    let frame = 0, last;
    const send = e => {
        const r = element.getBoundingClientRect();
        last = [(e.clientX - r.left) / r.width, (e.clientY - r.top) / r.height];
        frame ||= requestAnimationFrame(() => { frame = 0; report(...last); });
    };
    const down = e => {
        element.setPointerCapture(e.pointerId);
        send(e);
    };
    const move = e => {
        if (element.hasPointerCapture(e.pointerId)) send(e);
    };
    element.addEventListener('pointerdown', down);
    element.addEventListener('pointermove', move);
    if (!pickers.has(id)) pickers.set(id, []);
    pickers.get(id).push(() => {
        element.removeEventListener('pointerdown', down);
        element.removeEventListener('pointermove', move);
        cancelAnimationFrame(frame);
    });
}

export function initializeArea(element, dotNetRef, id) {
    track(id, element, (x, y) => dotNetRef.invokeMethodAsync('UpdateAreaFromJs', x, 1 - y));
}

export function initializeSlider(element, dotNetRef, id, type) {
    track(id, element, x => dotNetRef.invokeMethodAsync('UpdateSliderFromJs', type, x));
}

export function dispose(id) {
    pickers.get(id)?.forEach(stop => stop());
    pickers.delete(id);
}
