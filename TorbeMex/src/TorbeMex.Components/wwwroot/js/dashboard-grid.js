// Pointer drag and resize for BbDashboardGrid on a CSS grid. Each widget carries its place in
// data-col, data-row, data-col-span and data-row-span; a move is previewed by setting the
// widget's grid-column and grid-row and reported to .NET on release, which re-renders the widgets.
const grids = new Map();

export function initializeDashboardGrid(dotNetRef, id, options) {
    const el = document.querySelector(`[data-dashboard-id="${id}"]`);
    if (!el) return;
    const grid = { el, dotNetRef, options, breakpoint: null };
    grid.onDown = e => pointerDown(grid, e);
    el.addEventListener("pointerdown", grid.onDown);
    grid.observer = new ResizeObserver(() => checkBreakpoint(grid));
    grid.observer.observe(el.parentElement ?? el);
    grids.set(id, grid);
    checkBreakpoint(grid);
    requestCompact(id);
}

export function updateGridOptions(id, options) {
    const grid = grids.get(id);
    if (grid) grid.options = options;
}

// Resolves overlaps (and compacts upward when enabled), applies the places and reports them all.
export function requestCompact(id) {
    const grid = grids.get(id);
    if (!grid) return;
    const placed = settle(grid, null);
    placed.forEach(q => place(grid, q));
    call(grid, "JsOnCompactComplete", placed.map(q => ({ widgetId: q.id, col: q.col, row: q.row, colSpan: q.colSpan, rowSpan: q.rowSpan })));
}

export function disposeDashboardGrid(id) {
    const grid = grids.get(id);
    if (!grid) return;
    grid.el.removeEventListener("pointerdown", grid.onDown);
    grid.observer.disconnect();
    grids.delete(id);
}

function call(grid, method, ...args) {
    return grid.dotNetRef.invokeMethodAsync(method, ...args).catch(() => { });
}

function checkBreakpoint(grid) {
    const width = (grid.el.parentElement ?? grid.el).clientWidth;
    const o = grid.options;
    const breakpoint = width < o._smallBreakpoint ? "small" : width < o._mediumBreakpoint ? "medium" : "large";
    if (breakpoint !== grid.breakpoint) {
        grid.breakpoint = breakpoint;
        call(grid, "JsOnBreakpointChanged", breakpoint);
    }
}

function columns(grid) {
    const o = grid.options;
    return grid.breakpoint === "small" ? o._smallColumns : grid.breakpoint === "medium" ? o._mediumColumns : o.columns;
}

const clamp = (v, lo, hi) => Math.min(Math.max(v, lo), hi);

function read(w) {
    const d = w.dataset;
    return { id: d.widgetId, col: +d.col, row: +d.row, colSpan: +d.colSpan, rowSpan: +d.rowSpan, static: d.static === "true" };
}

function widgetElements(grid) {
    return [...grid.el.querySelectorAll("[data-dashboard-widget]")].filter(w => w.closest("[data-dashboard-id]") === grid.el);
}

function place(grid, q) {
    const w = widgetElements(grid).find(e => e.dataset.widgetId === q.id);
    if (!w) return;
    w.style.gridColumn = `${q.col} / span ${q.colSpan}`;
    w.style.gridRow = `${q.row} / span ${q.rowSpan}`;
}

// The grid cell under a pointer position, from the content box, the column count and the gap.
function cellAt(grid, x, y) {
    const o = grid.options, s = getComputedStyle(grid.el), r = grid.el.getBoundingClientRect();
    const left = r.left + grid.el.clientLeft + parseFloat(s.paddingLeft);
    const top = r.top + grid.el.clientTop + parseFloat(s.paddingTop);
    const width = grid.el.clientWidth - parseFloat(s.paddingLeft) - parseFloat(s.paddingRight);
    const cols = columns(grid);
    const cellWidth = (width - (cols - 1) * o.gap) / cols;
    return { col: Math.floor((x - left) / (cellWidth + o.gap)) + 1, row: Math.floor((y - top) / (o.rowHeight + o.gap)) + 1 };
}

const overlaps = (a, b) => a.col < b.col + b.colSpan && b.col < a.col + a.colSpan && a.row < b.row + b.rowSpan && b.row < a.row + a.rowSpan;

// Places every widget: static widgets keep their places, the moved one keeps its place unless a
// static one is there, and the others, top to bottom, are pushed down past what they overlap;
// with compaction on, all but the static ones then float up as far as they can.
function settle(grid, moved) {
    const cols = columns(grid);
    const fit = p => { const colSpan = Math.min(p.colSpan, cols); return { ...p, colSpan, col: clamp(p.col, 1, cols - colSpan + 1) }; };
    const all = widgetElements(grid).map(read).map(p => fit(p.id === moved?.id ? moved : p));
    const byPlace = (a, b) => a.row - b.row || a.col - b.col;
    const stack = (list, up) => list.filter(p => !p.static).reduce((placed, p) => {
        let row = Math.max(1, p.row);
        while (up && row > 1 && !placed.some(o => overlaps(o, { ...p, row: row - 1 }))) row--;
        while (placed.some(o => overlaps(o, { ...p, row }))) row++;
        return [...placed, { ...p, row }];
    }, list.filter(p => p.static));
    const placed = stack([...all.filter(p => p.id === moved?.id), ...all.filter(p => p.id !== moved?.id).sort(byPlace)], false);
    return grid.options.compact ? stack(placed.sort(byPlace), true) : placed;
}

function resized(p, dir, dc, dr, d, cols) {
    const minC = +d.minColSpan || 1, maxC = +d.maxColSpan || cols, minR = +d.minRowSpan || 1, maxR = +d.maxRowSpan || Infinity;
    let { col, row, colSpan, rowSpan } = p;
    if (dir.includes("e")) colSpan = clamp(p.colSpan + dc, minC, Math.min(maxC, cols - p.col + 1));
    if (dir.includes("w")) { colSpan = clamp(p.colSpan - dc, minC, Math.min(maxC, p.col + p.colSpan - 1)); col = p.col + p.colSpan - colSpan; }
    if (dir.includes("s")) rowSpan = clamp(p.rowSpan + dr, minR, maxR);
    if (dir.includes("n")) { rowSpan = clamp(p.rowSpan - dr, minR, Math.min(maxR, p.row + p.rowSpan - 1)); row = p.row + p.rowSpan - rowSpan; }
    return { ...p, col, row, colSpan, rowSpan };
}

function pointerDown(grid, e) {
    const o = grid.options;
    const handle = e.target.closest("[data-dashboard-resize-handle]");
    const w = e.target.closest("[data-dashboard-widget]");
    if (!w || e.button !== 0 || !widgetElements(grid).includes(w)) return;
    if (handle ? !o.allowResize : !o.allowDrag || w.dataset.draggable !== "true" || e.target.closest("button, a, input, select, textarea")) return;
    e.preventDefault();
    const start = cellAt(grid, e.clientX, e.clientY), p = read(w), cols = columns(grid);
    const dir = handle?.dataset.dashboardResizeHandle ?? "";
    let next = p;
    const move = ev => {
        const c = cellAt(grid, ev.clientX, ev.clientY), dc = c.col - start.col, dr = c.row - start.row;
        next = handle ? resized(p, dir, dc, dr, w.dataset, cols)
            : { ...p, col: clamp(p.col + dc, 1, cols - p.colSpan + 1), row: Math.max(1, p.row + dr) };
        place(grid, next);
    };
    const up = async () => {
        window.removeEventListener("pointermove", move);
        window.removeEventListener("pointerup", up);
        if (next === p) return;
        const before = new Map(widgetElements(grid).map(read).map(q => [q.id, q]));
        const placed = settle(grid, next);
        placed.forEach(q => place(grid, q));
        const self = placed.find(q => q.id === p.id);
        const others = placed.filter(q => q.id !== p.id && (q.col !== before.get(q.id).col || q.row !== before.get(q.id).row));
        const changes = list => list.map(q => ({ id: q.id, col: q.col, row: q.row }));
        if (handle) {
            await call(grid, "JsOnWidgetResizeEnd", p.id, self.col, self.row, self.colSpan, self.rowSpan);
            if (others.length) await call(grid, "JsOnLayoutResolved", "", changes(others));
        } else if (others.length) {
            await call(grid, "JsOnLayoutResolved", p.id, changes([self, ...others]));
        } else {
            await call(grid, "JsOnWidgetDragEnd", p.id, self.col, self.row);
        }
    };
    window.addEventListener("pointermove", move);
    window.addEventListener("pointerup", up);
}
