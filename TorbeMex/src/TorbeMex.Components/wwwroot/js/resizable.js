// Measures a BbResizablePanelGroup, so a drag in pixels can be turned into panel sizes.
export function size(element, horizontal) {
    const rect = element.getBoundingClientRect();
    return horizontal ? rect.width : rect.height;
}
