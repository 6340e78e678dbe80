// Scrolling for BbCommandVirtualizedGroup: rows are virtualized, so a row far down may not exist
// yet; the list is first scrolled to the row's estimated offset, then the rendered row is brought
// into view by id.

// Scrolls the list so row `index` of the group (rows `itemHeight` px tall) is inside the view,
// keeping `margin` px of room above or below it.
export function scrollToVirtualizedIndex(listId, containerId, index, itemHeight, margin) {
    const list = document.getElementById(listId);
    const container = document.getElementById(containerId);
    if (!list || !container) return;
    const top = container.getBoundingClientRect().top - list.getBoundingClientRect().top + list.scrollTop + index * itemHeight;
    if (top - margin < list.scrollTop) {
        list.scrollTop = Math.max(0, top - margin);
    } else if (top + itemHeight + margin > list.scrollTop + list.clientHeight) {
        list.scrollTop = top + itemHeight + margin - list.clientHeight;
    }
}

export function scrollElementIntoView(elementId, block) {
    document.getElementById(elementId)?.scrollIntoView({ block, inline: "nearest" });
}
