// Places open popover contents beside their triggers and reports Escape and outside presses.
const instances = new Map();
const opposite = { top: 'bottom', bottom: 'top', left: 'right', right: 'left' };

function place(p) {
    const { content, trigger, options: o } = p;
    if (!trigger || !content.isConnected) return;
    const t = trigger.getBoundingClientRect();
    if (o.matchTriggerWidth) content.style.width = `${t.width}px`;
    // The layout size, not the box the entry animation is scaling.
    const c = { width: content.offsetWidth, height: content.offsetHeight };
    const vw = document.documentElement.clientWidth, vh = document.documentElement.clientHeight;
    const vertical = o.side === 'top' || o.side === 'bottom';
    const room = { top: t.top, bottom: vh - t.bottom, left: t.left, right: vw - t.right };
    const need = (vertical ? c.height : c.width) + o.offset;
    const side = room[o.side] < need && room[opposite[o.side]] > room[o.side] ? opposite[o.side] : o.side;
    const along = (start, size, own) => o.align === 'start' ? start : o.align === 'end' ? start + size - own : start + (size - own) / 2;
    let x, y;
    if (vertical) {
        y = side === 'bottom' ? t.bottom + o.offset : t.top - c.height - o.offset;
        x = Math.max(0, Math.min(along(t.left, t.width, c.width), vw - c.width));
    } else {
        x = side === 'right' ? t.right + o.offset : t.left - c.width - o.offset;
        y = Math.max(0, Math.min(along(t.top, t.height, c.height), vh - c.height));
    }
    // Absolute content is placed against its offset parent rather than the viewport.
    const parent = getComputedStyle(content).position === 'absolute' ? content.offsetParent : null;
    if (parent) {
        const r = parent.getBoundingClientRect();
        x += parent.scrollLeft - r.left - parent.clientLeft;
        y += parent.scrollTop - r.top - parent.clientTop;
    }
    content.style.left = `${x}px`;
    content.style.top = `${y}px`;
    content.dataset.side = side;
}

function topmost(id) {
    return [...instances.keys()].pop() === id;
}

export function open(id, content, trigger, dotNetRef, options) {
    close(id, false);
    const p = { content, trigger, options };
    p.update = () => place(p);
    p.onKey = e => {
        if (e.key === 'Escape' && topmost(id)) dotNetRef.invokeMethodAsync('JsOnEscapeKey');
    };
    p.onPointer = e => {
        if (content.contains(e.target) || (options.ignoreTrigger && trigger?.contains(e.target))) return;
        dotNetRef.invokeMethodAsync('JsOnClickOutside');
    };
    p.resize = new ResizeObserver(p.update);
    p.resize.observe(content);
    window.addEventListener('resize', p.update);
    window.addEventListener('scroll', p.update, true);
    document.addEventListener('keydown', p.onKey);
    document.addEventListener('pointerdown', p.onPointer, true);
    instances.set(id, p);
    place(p);
}

export function close(id, restoreFocus) {
    const p = instances.get(id);
    if (!p) return;
    instances.delete(id);
    p.resize.disconnect();
    window.removeEventListener('resize', p.update);
    window.removeEventListener('scroll', p.update, true);
    document.removeEventListener('keydown', p.onKey);
    document.removeEventListener('pointerdown', p.onPointer, true);
    if (restoreFocus) p.trigger?.focus();
}
