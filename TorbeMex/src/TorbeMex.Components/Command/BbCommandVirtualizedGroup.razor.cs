using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.JSInterop;

namespace TorbeMex.Components;

/// <summary>
/// A group runs in one of three modes: provider mode (ItemsProvider set, which also requires
/// EnableLazyLoading), lazy mode (Virtualize pulls windows from Items, filtered in memory), or
/// eager mode (filtered and capped list handed to Virtualize). Most methods branch on these modes
/// in that order.
/// </summary>
public class BbCommandVirtualizedGroup<TItem> : ComponentBase, IDisposable, IVirtualizedGroupHandler
{
    private readonly string _id = Guid.NewGuid().ToString("N");

    // Cached filtered items
    private List<TItem>? _filteredItems;
    /// <summary>
    /// Holds the same items as _filteredItems, each paired with its position in the filtered list.
    /// That position is what focus, element ids and keyboard selection use, not the position in
    /// Items.
    /// </summary>
    private List<IndexedItem>? _indexedItems;

    // Track if this group has visible items (for CSS display)
    private bool _hasVisibleItems = true;

    // Track total vs filtered counts for "Showing X of Y" display
    private int _totalCount;
    /// <summary>
    /// In lazy and provider modes this is the number of matches and backs the "X of Y" header.
    /// Eager mode uses _filteredItems.Count instead.
    /// </summary>
    private int _filteredCount;

    // Focus tracking - index of the focused item (-1 means no focus)
    private int _focusedIndex = -1;
    // Track if we need to scroll the focused item into view
    private bool _shouldScrollIntoView;
    // Reference to the Virtualize component for scroll operations
    private Virtualize<IndexedItem>? _virtualizeRef;

    // Cached state for detecting changes
    private IReadOnlyList<TItem>? _cachedItems;
    /// <summary>
    /// Null means the cache is stale. UpdateFilteredItems reuses _indexedItems only when this
    /// equals the current search text ordinally, so every path that changes Items or the search
    /// sets it to null first.
    /// </summary>
    private string? _cachedSearchQuery;

    // Fields for lazy loading mode
    private List<TItem>? _lazyFilteredSource;
    /// <summary>
    /// Set to the highest index handed to Virtualize so far and reset to zero whenever the source
    /// changes.
    /// </summary>
    private int _lazyLoadedCount;

    // Fields for provider mode
    private CommandItemsProvider<TItem>? _cachedProvider;
    /// <summary>
    /// Holds provider items by absolute index, filled as Virtualize asks for windows. Keyboard
    /// selection in provider mode can only pick an index that has been loaded; a focused index that
    /// was never fetched selects nothing. It is cleared on a new provider or new search so that
    /// items from an earlier filter are not selected.
    /// </summary>
    private readonly Dictionary<int, TItem> _loadedItems = new();

    /// <summary>
    /// Gets or sets the array of items to display.
    /// </summary>
    [Parameter]
    public IReadOnlyList<TItem> Items { get; set; } = Array.Empty<TItem>();

    /// <summary>
    /// Gets or sets the maximum number of items rendered when lazy loading is disabled.
    /// A value of zero or less shows all matching items.
    /// </summary>
    [Parameter]
    public int MaxDisplayCount { get; set; } = 100;

    /// <summary>
    /// Gets or sets a value indicating whether lazy loading is enabled.
    /// When true, items are loaded on-demand from the <see cref="ItemsProvider"/> callback.
    /// Supply <see cref="Items"/> as an in-memory collection to filter / virtualize locally,
    /// or supply <see cref="ItemsProvider"/> to fetch a page of items asynchronously.
    /// </summary>
    [Parameter]
    public bool EnableLazyLoading { get; set; }

    /// <summary>
    /// Gets or sets the number of items to load per batch when lazy loading is enabled.
    /// </summary>
    [Parameter]
    public int LazyLoadBatchSize { get; set; } = 50;

    /// <summary>
    /// Gets or sets a callback that asynchronously provides items to display on demand.
    /// Requires <see cref="EnableLazyLoading"/> to be true. When set, the group ignores <see cref="Items"/>
    /// and delegates paging, filtering, and caching to the consumer.
    /// The provider receives the current search text in <see cref="CommandItemsProviderRequest.SearchText"/>
    /// and may return a total count that reflects a fully filtered set.
    /// </summary>
    [Parameter]
    public CommandItemsProvider<TItem>? ItemsProvider { get; set; }

    /// <summary>
    /// Gets a value indicating whether an items provider is supplied and should drive virtualization.
    /// </summary>
    private bool UseProvider => ItemsProvider is not null;

    // IVirtualizedGroupHandler implementation
    int IVirtualizedGroupHandler.VisibleItemCount => EnableLazyLoading
        ? _filteredCount
        : (_indexedItems?.Count ?? 0);

    /// <summary>
    /// Lets the context drive keyboard focus. A change of index requests a scroll on the next
    /// render, but -1 (no focus) does not. Setting the same index again does not scroll again.
    /// </summary>
    int IVirtualizedGroupHandler.FocusedIndex
    {
        get => _focusedIndex;
        set
        {
            if (_focusedIndex != value)
            {
                _focusedIndex = value;
                _shouldScrollIntoView = value >= 0;
            }
        }
    }

    void IVirtualizedGroupHandler.NotifyStateChanged()
    {
        StateHasChanged();
    }

    /// <summary>
    /// Picks the source for the active mode. Lazy mode falls back to Items when the search is
    /// blank, because _lazyFilteredSource is then null. Out-of-range or negative indexes are
    /// ignored silently.
    /// </summary>
    async Task IVirtualizedGroupHandler.SelectFocusedItemAsync()
    {
        if (UseProvider)
        {
            if (_focusedIndex >= 0 && _loadedItems.TryGetValue(_focusedIndex, out var item))
            {
                await SelectItem(item);
            }
        }
        else if (EnableLazyLoading)
        {
            var sourceItems = _lazyFilteredSource ?? Items;
            if (sourceItems is not null && _focusedIndex >= 0 && _focusedIndex < sourceItems.Count)
            {
                await SelectItem(sourceItems[_focusedIndex]);
            }
        }
        else if (_indexedItems is not null && _focusedIndex >= 0 && _focusedIndex < _indexedItems.Count)
        {
            await SelectItem(_indexedItems[_focusedIndex].Item);
        }
    }

    /// <summary>
    /// Clamps to the last valid index. With zero items the clamp gives -1 and the method returns
    /// early without changing focus.
    /// </summary>
    async Task IVirtualizedGroupHandler.ScrollToIndexAsync(int index)
    {
        var maxIndex = EnableLazyLoading
            ? _filteredCount
            : (_indexedItems?.Count ?? 0);

        if (index >= maxIndex)
        {
            index = maxIndex - 1;
        }

        if (index < 0)
        {
            return;
        }

        // Set the focused index and mark for scroll
        _focusedIndex = index;
        // Also causes OnAfterRenderAsync to bring the row into view once Virtualize has rendered
        // it. The JS call below only scrolls the container to an estimated offset.
        _shouldScrollIntoView = true;

        // Trigger virtualize to scroll to the target index
        if (Context is not null)
        {
            try
            {
                var listId = Context.ListId;
                var containerId = $"vgroup-container-{_id}";
                // Must match the ItemSize of 32 given to Virtualize, since the script turns the
                // index into a pixel offset. For example, index 10 is about 320 px down.
                const int itemHeight = 32;

                var module = await JS.InvokeAsync<IJSObjectReference>("import",
                    "./_content/TorbeMex.Components/js/virtualization-scroll.js");
                await module.InvokeVoidAsync("scrollToVirtualizedIndex",
                    listId, containerId, index, itemHeight, itemHeight);
                // The 50 ms pause gives Virtualize time to render the rows around the new offset
                // before StateHasChanged and the scroll-into-view pass look for the element id.
                await module.DisposeAsync();

                // Wait for the item to be rendered
                await Task.Delay(50);
            }
            catch
            {
                // JS not available or element not found, skip
            }
        }

        StateHasChanged();
    }

    private string CssClass => ClassNames.cn("p-1 text-foreground", Class);

    /// <summary>
    /// Gets the display style for the group container.
    /// When there are no visible items (all filtered out), returns "display: none" to fully hide the group and heading.
    /// This works in conjunction with the CSS parent selector `:has([role=option])` to ensure headings are also hidden.
    /// </summary>
    private string? MergedGroupStyle
    {
        get
        {
            // Hides the whole group, heading included, once a filter leaves no matches.
            var displayStyle = _hasVisibleItems ? null : "display: none";

            var userStyle = AdditionalAttributes?.TryGetValue("style", out object? value) == true
                ? value?.ToString()
                : null;

            if (string.IsNullOrEmpty(userStyle)) return displayStyle;
            // The hide rule goes first and any style from AdditionalAttributes is appended after
            // it. For example, "color:red" becomes "display: none; color:red".
            if (!string.IsNullOrEmpty(displayStyle)) return $"{displayStyle}; {userStyle}";
            return userStyle;
        }
    }

    /// <summary>
    /// Gets or sets the JSRuntime instance.
    /// </summary>
    [Inject]
    private IJSRuntime JS { get; set; } = default!;

    /// <summary>
    /// Gets or sets the heading text displayed above the group.
    /// </summary>
    [Parameter]
    public string? Heading { get; set; }

    /// <summary>
    /// Gets or sets any additional CSS classes.
    /// </summary>
    [Parameter]
    public string? Class { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Gets the element ID for an item by its index.
    /// </summary>
    private string GetItemId(int index) => $"vgroup-{_id}-item-{index}";

    /// <summary>
    /// Gets or sets the template for rendering each item.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public RenderFragment<TItem> ItemTemplate { get; set; } = default!;

    /// <summary>
    /// Gets or sets the function to get the value from an item.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public Func<TItem, string> ItemValue { get; set; } = default!;

    /// <summary>
    /// Gets or sets the function to get the searchable text from an item.
    /// If not specified, ItemValue is used for filtering.
    /// </summary>
    [Parameter]
    public Func<TItem, string>? ItemSearchText { get; set; }

    /// <summary>
    /// Gets or sets the cascaded CommandContext.
    /// </summary>
    [CascadingParameter]
    public CommandContext? Context { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "id", $"vgroup-container-{_id}");
        builder.AddAttribute(2, "class", CssClass);
        builder.AddAttribute(4, "role", "group");
        // Points at the heading's id only when a heading is rendered, so there is never a dangling
        // label reference.
        builder.AddAttribute(5, "aria-labelledby", string.IsNullOrWhiteSpace(Heading) ? null : $"command-group-{_id}");
        builder.AddMultipleAttributes(6, AdditionalAttributes);
        // After the caller's attributes, so the merged style, which holds the caller's style and
        // the hide rule, replaces the caller's own.
        builder.AddAttribute(3, "style", MergedGroupStyle);

        if (!string.IsNullOrWhiteSpace(Heading))
        {
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "id", $"command-group-{_id}");
            builder.AddAttribute(9, "class", "px-2 py-1.5 text-xs font-medium text-muted-foreground");
            builder.AddContent(10, Heading);

            // Shows "(X of Y)" only when there is something to count and the counts differ. For
            // example, 1000 items with 12 matches renders "(12 of 1000)". In eager mode,
            // MaxDisplayCount alone can cause this: 500 items capped at 100 shows "(100 of 500)"
            // even without a search.
            if (_totalCount > 0)
            {
                var shownCount = EnableLazyLoading ? _filteredCount : (_filteredItems?.Count ?? 0);
                if (shownCount != _totalCount)
                {
                    builder.OpenElement(11, "span");
                    builder.AddAttribute(12, "class", "ml-1 opacity-70");
                    builder.AddContent(13, "(");
                    builder.AddContent(14, shownCount);
                    builder.AddContent(15, " of ");
                    builder.AddContent(16, _totalCount);
                    builder.AddContent(17, ")");
                    builder.CloseElement();
                }
            }

            builder.CloseElement();
        }

        // Provider mode always renders Virtualize, because totals are known only after the
        // provider answers. Skipping it would mean the first request is never made.
        if (_hasVisibleItems || UseProvider)
        {
            if (EnableLazyLoading)
            {
                builder.OpenComponent<Virtualize<IndexedItem>>(18);
                builder.AddAttribute(19, "ItemsProvider", new ItemsProviderDelegate<IndexedItem>(LoadItemsAsync));
                // Row height is fixed at 32 so that ScrollToIndexAsync can compute offsets. Rows
                // taller than this make the offsets drift.
                builder.AddAttribute(20, "ItemSize", 32f);
                builder.AddAttribute(21, "OverscanCount", 5);
                builder.AddAttribute(22, "ItemContent", (RenderFragment<IndexedItem>)RenderItem);
                builder.AddAttribute(23, "Placeholder", (RenderFragment<PlaceholderContext>)(context => placeholderBuilder =>
                {
                    placeholderBuilder.AddMarkupContent(0, "<div class=\"px-2 py-1.5 text-sm text-muted-foreground animate-pulse\">Loading...</div>");
                }));
                // The reference is needed later to call RefreshDataAsync when the search or the
                // source changes. Only lazy and provider modes capture it.
                builder.AddComponentReferenceCapture(24, value => _virtualizeRef = (Virtualize<IndexedItem>)value);
                builder.CloseComponent();
            }
            else if (_indexedItems is not null && _indexedItems.Count > 0)
            {
                builder.OpenComponent<Virtualize<IndexedItem>>(25);
                builder.AddAttribute(26, "Items", _indexedItems);
                builder.AddAttribute(27, "ItemSize", 32f);
                builder.AddAttribute(28, "OverscanCount", 5);
                builder.AddAttribute(29, "ItemContent", (RenderFragment<IndexedItem>)RenderItem);
                builder.CloseComponent();
            }
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Renders a single option row for an indexed item.
    /// </summary>
    private RenderFragment RenderItem(IndexedItem indexed) => itemBuilder =>
    {
        itemBuilder.OpenElement(0, "div");
        // The id contains the filtered index, not the position in Items, so the same item gets a
        // different id under a different search.
        itemBuilder.AddAttribute(1, "id", GetItemId(indexed.Index));
        itemBuilder.AddAttribute(2, "role", "option");
        itemBuilder.AddAttribute(3, "aria-selected", IsItemFocusedByIndex(indexed.Index) ? "true" : "false");
        itemBuilder.AddAttribute(4, "data-focused", IsItemFocusedByIndex(indexed.Index) ? "true" : "false");
        itemBuilder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectItem(indexed.Item)));
        // Hover focus is ignored while keyboard navigation is active; see FocusItemByIndex.
        itemBuilder.AddAttribute(6, "onmouseenter", EventCallback.Factory.Create<MouseEventArgs>(this, () => FocusItemByIndex(indexed.Index)));
        itemBuilder.AddAttribute(7, "onmousemove", EventCallback.Factory.Create<MouseEventArgs>(this, HandleMouseMove));
        itemBuilder.AddAttribute(8, "class", GetItemCssClassByIndex(indexed.Index));
        itemBuilder.AddContent(9, ItemTemplate(indexed.Item));
        itemBuilder.CloseElement();
    };

    protected override void OnInitialized()
    {
        // Provider mode works only through Virtualize's ItemsProvider path, which is rendered only
        // when lazy loading is on. Without it the provider would never be called, so this
        // combination fails at startup.
        if (UseProvider && !EnableLazyLoading)
        {
            throw new InvalidOperationException(
                $"{nameof(BbCommandVirtualizedGroup<TItem>)}.{nameof(ItemsProvider)} requires {nameof(EnableLazyLoading)}=\"true\". " +
                "Set EnableLazyLoading or supply Items instead.");
        }

        if (Context is not null)
        {
            Context.OnSearchChanged += HandleSearchChanged;
            Context.OnKeyboardNavigationChanged += HandleKeyboardNavigationChanged;
            // Registration order in the context decides which group IsFirstVisibleGroup treats as
            // first. Dispose must undo these subscriptions.
            Context.RegisterVirtualizedGroup(this);
        }
        _cachedItems = Items;
        _cachedProvider = ItemsProvider;

        if (UseProvider)
        {
            _hasVisibleItems = true;
        }
        else if (EnableLazyLoading)
        {
            UpdateLazyFilteredSource();
        }
        else
        {
            UpdateFilteredItems();
        }
    }

    protected override async Task OnParametersSetAsync()
    {
        if (UseProvider)
        {
            // Refresh virtualization when the consumer swaps in a new provider delegate
            if (!ReferenceEquals(ItemsProvider, _cachedProvider))
            {
                _cachedProvider = ItemsProvider;
                _loadedItems.Clear();
                _lazyLoadedCount = 0;
                // Force a fresh filter cycle on the next query
                _cachedSearchQuery = null;
                _hasVisibleItems = true;

                // The reference is null until the first render. In that case Virtualize makes its
                // initial request with the new provider anyway.
                if (_virtualizeRef is not null)
                {
                    await _virtualizeRef.RefreshDataAsync();
                }
            }
        }
        else if (!ReferenceEquals(Items, _cachedItems))
        {
            _cachedItems = Items;
            _cachedSearchQuery = null;

            if (EnableLazyLoading)
            {
                UpdateLazyFilteredSource();
                // Reset after refiltering and before the refresh, so that Virtualize's new
                // requests start the count again.
                _lazyLoadedCount = 0;
                if (_virtualizeRef is not null)
                {
                    await _virtualizeRef.RefreshDataAsync();
                }
            }
            else
            {
                UpdateFilteredItems();
            }
        }
    }

    /// <summary>
    /// Scrolls only once per request. The flag is cleared before the await so that a re-render
    /// during the JS call does not scroll twice.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Handle scrolling to focused item after re-render
        if (_shouldScrollIntoView && _focusedIndex >= 0)
        {
            _shouldScrollIntoView = false;
            var elementId = GetItemId(_focusedIndex);

            try
            {
                // Only scroll-to-start for first item if we're the first visible group
                // This prevents jumping when navigating within a group
                var isFirstItem = _focusedIndex == 0;
                var isFirstGroup = isFirstItem && Context is not null && IsFirstVisibleGroup();

                // "start" is used only for item 0 of the topmost visible group, so the heading
                // stays visible at the top of the list. Everywhere else "nearest" avoids jumping
                // while moving within a group.
                var scrollBlock = (isFirstItem && isFirstGroup) ? "start" : "nearest";

                await using var module = await JS.InvokeAsync<IJSObjectReference>("import",
                    "./_content/TorbeMex.Components/js/virtualization-scroll.js");
                await module.InvokeVoidAsync("scrollElementIntoView", elementId, scrollBlock);
            }
            catch
            {
                // JS not available or element not found, skip
            }
        }
    }

    /// <summary>
    /// Checks if this group is the first group with visible items in the context.
    /// </summary>
    private bool IsFirstVisibleGroup()
    {
        if (Context is null) return false;

        foreach (var group in Context.GetVirtualizedGroups())
        {
            if (group.VisibleItemCount > 0)
            {
                // Only the first group with matches counts. Groups whose results have all been
                // filtered out are skipped.
                return ReferenceEquals(group, this);
            }
        }
        return false;
    }

    /// <summary>
    /// Filters items based on the current search query and caches the result.
    /// Uses source items directly for optimal performance with large datasets.
    /// </summary>
    private void UpdateFilteredItems()
    {
        // An empty source also clears the cached query, so the next non-empty Items list is always
        // filtered again.
        if (Items is null || Items.Count == 0)
        {
            _filteredItems = [];
            _indexedItems = [];
            _totalCount = 0;
            _hasVisibleItems = false;
            _cachedSearchQuery = null;
            return;
        }

        var searchQuery = Context?.SearchQuery ?? "";

        // Check if we can use the cached filtered results
        if (string.Equals(_cachedSearchQuery, searchQuery, StringComparison.Ordinal) && _indexedItems is not null)
        {
            // Cache hit - no need to recalculate
            return;
        }

        _cachedSearchQuery = searchQuery;
        // The total is the full source size, not the number of matches. The header compares the
        // two.
        _totalCount = Items.Count;

        if (string.IsNullOrWhiteSpace(searchQuery))
        {
            // No filter - use source items directly with indexing
            var maxItems = MaxDisplayCount > 0 ? Math.Min(MaxDisplayCount, Items.Count) : Items.Count;
            _filteredItems = new List<TItem>(maxItems);
            _indexedItems = new List<IndexedItem>(maxItems);

            for (var i = 0; i < maxItems; i++)
            {
                _filteredItems.Add(Items[i]);
                _indexedItems.Add(new IndexedItem(Items[i], i));
            }
        }
        else
        {
            var searchSelector = ItemSearchText ?? ItemValue;
            _filteredItems = [];
            _indexedItems = [];

            // Filter with index tracking
            var displayIndex = 0;
            foreach (var item in Items)
            {
                var searchText = searchSelector(item);
                // Matching is a case-insensitive ordinal substring test. The selector must not
                // return null, or Contains throws.
                if (searchText.Contains(searchQuery, StringComparison.OrdinalIgnoreCase))
                {
                    _filteredItems.Add(item);
                    _indexedItems.Add(new IndexedItem(item, displayIndex));
                    displayIndex++;

                    // Stops scanning once the cap is reached, so the count shown is at most
                    // MaxDisplayCount, not the true number of matches.
                    if (MaxDisplayCount > 0 && displayIndex >= MaxDisplayCount)
                    {
                        break;
                    }
                }
            }
        }

        _hasVisibleItems = _indexedItems.Count > 0;
    }

    /// <summary>
    /// Updates the filtered source for lazy loading mode.
    /// This creates a filtered list but doesn't render items until requested.
    /// </summary>
    private void UpdateLazyFilteredSource()
    {
        if (Items is null || Items.Count == 0)
        {
            _lazyFilteredSource = [];
            _filteredCount = 0;
            _totalCount = 0;
            _hasVisibleItems = false;
            return;
        }

        _totalCount = Items.Count;
        var searchQuery = Context?.SearchQuery ?? "";

        if (string.IsNullOrWhiteSpace(searchQuery))
        {
            // Null means no filter, and readers fall back to Items directly. This avoids copying a
            // large source when the search is blank.
            _lazyFilteredSource = null; // Use original Items
            _filteredCount = Items.Count;
        }
        else
        {
            var searchSelector = ItemSearchText ?? ItemValue;
            _lazyFilteredSource = [];

            foreach (var item in Items)
            {
                var searchText = searchSelector(item);
                if (searchText.Contains(searchQuery, StringComparison.OrdinalIgnoreCase))
                {
                    _lazyFilteredSource.Add(item);
                }
            }

            _filteredCount = _lazyFilteredSource.Count;
        }

        _hasVisibleItems = _filteredCount > 0;
    }

    /// <summary>
    /// Callback for virtualized loading of items via Items or ItemsProvider.
    /// </summary>
    private async ValueTask<ItemsProviderResult<IndexedItem>> LoadItemsAsync(ItemsProviderRequest request)
    {
        if (UseProvider)
        {
            return await LoadFromProviderAsync(request);
        }

        var sourceItems = _lazyFilteredSource ?? Items;
        var totalCount = sourceItems.Count;

        // Get the requested range
        var startIndex = request.StartIndex;
        // Clamps the window to the end of the source. For example, a request for 20 items starting
        // at 95 of 100 returns 5. Past the end it returns an empty page but still reports the
        // total.
        var count = Math.Min(request.Count, totalCount - startIndex);

        if (count <= 0)
        {
            return new ItemsProviderResult<IndexedItem>(Array.Empty<IndexedItem>(), totalCount);
        }

        // Load items for the requested range
        var loadedItems = new IndexedItem[count];

        for (var i = 0; i < count; i++)
        {
            var sourceIndex = startIndex + i;
            loadedItems[i] = new IndexedItem(sourceItems[sourceIndex], sourceIndex);
        }

        _lazyLoadedCount = Math.Max(_lazyLoadedCount, startIndex + count);

        return new ItemsProviderResult<IndexedItem>(loadedItems, totalCount);
    }

    /// <summary>
    /// Calls the consumer's <see cref="ItemsProvider"/> for the requested window and maps
    /// the response into virtualized <see cref="IndexedItem"/> entries.
    /// </summary>
    private async ValueTask<ItemsProviderResult<IndexedItem>> LoadFromProviderAsync(ItemsProviderRequest request)
    {
        var searchQuery = Context?.SearchQuery;
        var providerRequest = new CommandItemsProviderRequest
        {
            StartIndex = request.StartIndex,
            Count = request.Count,
            SearchText = string.IsNullOrWhiteSpace(searchQuery) ? null : searchQuery,
            CancellationToken = request.CancellationToken
        };

        CommandItemsProviderResult<TItem> result;
        try
        {
            result = await ItemsProvider!(providerRequest);
        }
        catch (OperationCanceledException)
        {
            // A cancelled request returns an empty page with the last known count. This keeps
            // Virtualize's scroll height the same instead of collapsing it to zero. Exceptions
            // other than cancellation are not caught here.
            return new ItemsProviderResult<IndexedItem>(Array.Empty<IndexedItem>(), _filteredCount);
        }

        // Items are materialized once, so a lazy sequence from the provider is not enumerated
        // twice.
        var loadedItems = result.Items as IList<TItem> ?? result.Items.ToList();
        var mapped = new IndexedItem[loadedItems.Count];
        for (var i = 0; i < loadedItems.Count; i++)
        {
            // Indexes are absolute within the provider's filtered set, matching the element ids
            // and the keys in _loadedItems.
            var absoluteIndex = request.StartIndex + i;
            mapped[i] = new IndexedItem(loadedItems[i], absoluteIndex);
            _loadedItems[absoluteIndex] = loadedItems[i];
        }

        _lazyLoadedCount = Math.Max(_lazyLoadedCount, request.StartIndex + loadedItems.Count);

        // Notify only when totals change to keep the "Showing X of Y" header in sync
        var previousHasVisible = _hasVisibleItems;
        // In provider mode the total and the filtered count are both the provider's total.
        // Re-rendering only on a change avoids a render on every page load.
        if (_totalCount != result.TotalItemCount ||
            _filteredCount != result.TotalItemCount ||
            previousHasVisible != result.TotalItemCount > 0)
        {
            _totalCount = result.TotalItemCount;
            _filteredCount = result.TotalItemCount;
            _hasVisibleItems = result.TotalItemCount > 0;
            StateHasChanged();
        }

        return new ItemsProviderResult<IndexedItem>(mapped, result.TotalItemCount);
    }

    /// <summary>
    /// Handles search query changes from the context.
    /// </summary>
    private async void HandleSearchChanged()
    {
        _cachedSearchQuery = null; // Invalidate cache

        if (UseProvider)
        {
            // Clear all cached pages so any retained loaded items don't surface under a new filter
            _loadedItems.Clear();
            _lazyLoadedCount = 0;
            // Provider mode keeps the group visible so that Virtualize keeps asking for data.
            // LoadFromProviderAsync hides the group if the new total is zero.
            _hasVisibleItems = true; // Assume visible until provider tells us otherwise
            _focusedIndex = -1;
            StateHasChanged();

            if (_virtualizeRef is not null)
            {
                await _virtualizeRef.RefreshDataAsync();
            }
            return;
        }

        if (EnableLazyLoading)
        {
            UpdateLazyFilteredSource();
            _lazyLoadedCount = 0;

            if (_virtualizeRef is not null)
            {
                await _virtualizeRef.RefreshDataAsync();
            }
        }
        else
        {
            UpdateFilteredItems();
        }

        // Focus is cleared after any search change, because indexes now refer to a different
        // filtered list.
        _focusedIndex = -1;
        StateHasChanged();
    }

    /// <summary>
    /// Handles keyboard navigation state changes from the context.
    /// </summary>
    private void HandleKeyboardNavigationChanged(bool isKeyboardNavigating)
    {
        // Re-render items to update their hover/non-hover styling
        StateHasChanged();
    }

    /// <summary>
    /// Gets whether an item is focused based on its index.
    /// </summary>
    private bool IsItemFocusedByIndex(int index) => _focusedIndex >= 0 && _focusedIndex == index;

    /// <summary>
    /// Handles mouse move events to detect when user starts using the mouse.
    /// </summary>
    private void HandleMouseMove()
    {
        Context?.OnMouseMove();
    }

    /// <summary>
    /// Focuses an item by its index.
    /// </summary>
    private void FocusItemByIndex(int index)
    {
        // While the keyboard is navigating, rows moving under a stationary pointer raise
        // mouseenter. Ignoring those events keeps keyboard focus from jumping to the pointer.
        if (Context?.IsKeyboardNavigating == true)
        {
            return;
        }

        if (index >= 0 && index != _focusedIndex)
        {
            // Focus the item directly without updating Context.CurrentFocusedItem
            // This avoids full re-renders when item values change during keyboard navigation
            _focusedIndex = index;
            // Notify Context which group has focus
            Context?.SetVirtualizedGroupFocus(this, index);
            StateHasChanged();
        }
    }

    /// <summary>
    /// Selects an item.
    /// </summary>
    private async Task SelectItem(TItem item)
    {
        if (Context is not null)
        {
            // Selection only reports the item's value through the context callback. Without a
            // context, or without a bound callback, clicking does nothing.
            var val = ItemValue(item);

            // Update value (two-way binding)
            if (Context.OnValueChange.HasDelegate)
            {
                await Context.OnValueChange.InvokeAsync(val);
            }
        }
    }

    /// <summary>
    /// Gets the CSS class for an item based on the focused index.
    /// </summary>
    private string GetItemCssClassByIndex(int index)
    {
        var isFocused = IsItemFocusedByIndex(index);
        var isKeysMode = Context?.IsKeyboardNavigating == true;
        var baseClasses = "relative flex cursor-pointer select-none items-center rounded-sm px-2 py-1.5 text-sm outline-none";
        // Hover highlighting is dropped in keyboard mode so that only the focused row appears
        // highlighted.
        var hoverClasses = isKeysMode ? "" : " hover:bg-accent hover:text-accent-foreground";
        var focusedClasses = isFocused ? " bg-accent text-accent-foreground" : "";

        return $"{baseClasses}{hoverClasses}{focusedClasses}";
    }

    public void Dispose()
    {
        if (Context is not null)
        {
            Context.OnSearchChanged -= HandleSearchChanged;
            Context.OnKeyboardNavigationChanged -= HandleKeyboardNavigationChanged;
            Context.UnregisterVirtualizedGroup(this);
        }
    }

    /// <summary>
    /// Represents an item with its original index for proper value tracking.
    /// </summary>
    private readonly struct IndexedItem
    {
        public readonly TItem Item;
        public readonly int Index;

        public IndexedItem(TItem item, int index)
        {
            Item = item;
            Index = index;
        }
    }
}
