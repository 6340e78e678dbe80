using Microsoft.AspNetCore.Components;

namespace TorbeMex.Components;

/// <summary>
/// State shared by one <see cref="BbCommand"/> and the items, lists, groups and separators inside
/// it: the registered items, the virtualized groups, the search query and the keyboard focus.
/// Focus indexes run over the enabled items that match the query, followed by the visible rows
/// of each virtualized group in registration order.
/// </summary>
public class CommandContext
{
    private readonly List<CommandItemMetadata?> _items = [];
    private readonly List<IVirtualizedGroupHandler> _groups = [];
    private int _focusedIndex = -1;
    private IVirtualizedGroupHandler? _focusedGroup;

    /// <summary>Gets whether focus is being moved with the keyboard rather than the pointer.</summary>
    public bool IsKeyboardNavigating { get; private set; }

    /// <summary>Gets the current search text.</summary>
    public string SearchQuery { get; private set; } = string.Empty;

    /// <summary>Gets the custom filter (item, query) used instead of the substring match.</summary>
    public Func<CommandItemMetadata, string, bool>? FilterFunction { get; internal set; }

    /// <summary>Gets the DOM id of the scrolling list.</summary>
    public string ListId { get; } = $"command-list-{Guid.NewGuid():N}";

    /// <summary>Gets the callback raised with the value of a selected item.</summary>
    public EventCallback<string> OnValueChange { get; internal set; }

    /// <summary>Raised with the previous and the new focused index.</summary>
    public event Action<int, int>? OnFocusChanged;

    /// <summary>Raised after the search query changed.</summary>
    public event Action? OnSearchChanged;

    /// <summary>Raised when keyboard navigation starts or ends.</summary>
    public event Action<bool>? OnKeyboardNavigationChanged;

    /// <summary>Raised after a change that can show or hide items.</summary>
    public event Action? OnStateChanged;

    /// <summary>Registers an item and returns its slot.</summary>
    public int RegisterItem(string? value, string searchText, bool disabled, EventCallback onSelect, string? groupId)
    {
        _items.Add(new CommandItemMetadata());
        UpdateItem(_items.Count - 1, value, searchText, disabled, onSelect, groupId);
        return _items.Count - 1;
    }

    /// <summary>Updates the item in a slot in place, so filtered lists keep finding the same entry.</summary>
    public void UpdateItem(int index, string? value, string searchText, bool disabled, EventCallback onSelect, string? groupId)
    {
        if (GetItemByIndex(index) is not { } item)
        {
            return;
        }

        item.Value = value ?? string.Empty;
        item.SearchText = searchText;
        item.Disabled = disabled;
        item.OnSelect = onSelect;
        item.GroupId = groupId;
    }

    /// <summary>Frees a slot; the other items keep theirs.</summary>
    public void UnregisterItem(int index)
    {
        if (GetItemByIndex(index) is not null)
        {
            _items[index] = null;
        }
    }

    /// <summary>Gets the DOM id of the item in a slot.</summary>
    public string GetItemId(int index) => $"{ListId}-item-{index}";

    /// <summary>Gets the item in a slot, or null for a free or unknown slot.</summary>
    public CommandItemMetadata? GetItemByIndex(int index) => index >= 0 && index < _items.Count ? _items[index] : null;

    /// <summary>Gets the enabled items that match the query, in registration order.</summary>
    public List<CommandItemMetadata> GetFilteredItems() => _items.OfType<CommandItemMetadata>().Where(i => !i.Disabled && Matches(i)).ToList();

    /// <summary>Gets whether any item or virtualized group row matches the query.</summary>
    public bool HasVisibleItems() => _items.OfType<CommandItemMetadata>().Any(Matches) || _groups.Any(g => g.VisibleItemCount > 0);

    /// <summary>Runs the select callback of the first enabled item with this value, then reports the value.</summary>
    public async Task SelectItemByValueAsync(string value)
    {
        if (_items.FirstOrDefault(i => i is { Disabled: false } && i.Value == value) is { } item)
        {
            await SelectAsync(item);
        }
    }

    /// <summary>Ends keyboard navigation once the pointer really moves.</summary>
    public void OnMouseMove() => SetKeyboardNavigating(false);

    /// <summary>Focuses the filtered item at an index (-1 for none) and clears group focus.</summary>
    public void SetFocusedIndex(int index)
    {
        ClearGroupFocus(null);
        SetItemFocus(index);
    }

    /// <summary>Adds a virtualized group; registration order is navigation order.</summary>
    public void RegisterVirtualizedGroup(IVirtualizedGroupHandler group) => _groups.Add(group);

    /// <summary>Removes a virtualized group.</summary>
    public void UnregisterVirtualizedGroup(IVirtualizedGroupHandler group)
    {
        _groups.Remove(group);
        if (_focusedGroup == group)
        {
            _focusedGroup = null;
        }
    }

    /// <summary>Gets the virtualized groups in registration order.</summary>
    public IEnumerable<IVirtualizedGroupHandler> GetVirtualizedGroups() => _groups;

    /// <summary>Records that a group holds focus (it has set its own index) and clears focus elsewhere.</summary>
    public void SetVirtualizedGroupFocus(IVirtualizedGroupHandler group, int index)
    {
        SetItemFocus(-1);
        ClearGroupFocus(group);
        _focusedGroup = group;
    }

    /// <summary>Sets the search query and lets items and groups filter again.</summary>
    internal void SetSearch(string query)
    {
        if (query == SearchQuery)
        {
            return;
        }

        SearchQuery = query;
        // Items and groups drop their own focus on a new query.
        _focusedIndex = -1;
        _focusedGroup = null;
        OnSearchChanged?.Invoke();
        OnStateChanged?.Invoke();
    }

    /// <summary>Moves focus with ArrowDown, ArrowUp, Home and End, and selects the focused row with Enter.</summary>
    internal async Task HandleKeyAsync(string key)
    {
        var filtered = GetFilteredItems();
        if (key == "Enter")
        {
            if (_focusedGroup is not null)
            {
                await _focusedGroup.SelectFocusedItemAsync();
            }
            else if (_focusedIndex >= 0 && _focusedIndex < filtered.Count)
            {
                await SelectAsync(filtered[_focusedIndex]);
            }
            return;
        }

        var total = filtered.Count + _groups.Sum(g => g.VisibleItemCount);
        var current = _focusedGroup is null ? _focusedIndex : filtered.Count + GroupOffset(_focusedGroup) + _focusedGroup.FocusedIndex;
        var next = key switch
        {
            "ArrowDown" => current < 0 ? 0 : Math.Min(current + 1, total - 1),
            "ArrowUp" => current < 0 ? total - 1 : Math.Max(current - 1, 0),
            "Home" => 0,
            "End" => total - 1,
            _ => -1
        };
        if (next < 0 || total == 0)
        {
            return;
        }

        // Set first, so the newly focused row scrolls itself into view.
        SetKeyboardNavigating(true);
        if (next < filtered.Count)
        {
            SetFocusedIndex(next);
            return;
        }

        next -= filtered.Count;
        foreach (var group in _groups)
        {
            if (next < group.VisibleItemCount)
            {
                SetVirtualizedGroupFocus(group, next);
                await group.ScrollToIndexAsync(next);
                return;
            }
            next -= group.VisibleItemCount;
        }
    }

    private bool Matches(CommandItemMetadata item) =>
        string.IsNullOrWhiteSpace(SearchQuery)
        || (FilterFunction?.Invoke(item, SearchQuery) ?? item.SearchText?.Contains(SearchQuery, StringComparison.OrdinalIgnoreCase) == true);

    private async Task SelectAsync(CommandItemMetadata item)
    {
        await item.OnSelect.InvokeAsync();
        await OnValueChange.InvokeAsync(item.Value);
    }

    private int GroupOffset(IVirtualizedGroupHandler group) => _groups.TakeWhile(g => g != group).Sum(g => g.VisibleItemCount);

    private void SetItemFocus(int index)
    {
        var previous = _focusedIndex;
        _focusedIndex = index;
        if (previous != index)
        {
            OnFocusChanged?.Invoke(previous, index);
        }
    }

    private void ClearGroupFocus(IVirtualizedGroupHandler? except)
    {
        foreach (var group in _groups.Where(g => g != except && g.FocusedIndex >= 0))
        {
            group.FocusedIndex = -1;
            group.NotifyStateChanged();
        }
        _focusedGroup = except;
    }

    private void SetKeyboardNavigating(bool value)
    {
        if (IsKeyboardNavigating != value)
        {
            IsKeyboardNavigating = value;
            OnKeyboardNavigationChanged?.Invoke(value);
        }
    }
}
