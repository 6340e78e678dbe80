/*
 * Renders one option of a command list and keeps it in step with a shared CommandContext received
 * as a cascading parameter. On initialization it registers its Value, search text, disabled flag,
 * select callback and group with the context, and subscribes to focus, search and keyboard-mode
 * events. OnParametersSet pushes later parameter changes to the same registration, and Dispose
 * undoes both the registration and the subscriptions. Each search change recomputes whether the
 * item passes the filter and where it sits among the filtered items, which is the index space the
 * context's focus events use. Focus that arrives by keyboard sets a flag that OnAfterRenderAsync
 * turns into a JS scroll call.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace TorbeMex.Components;

/// <summary>
/// An item in a command list (BbCommandList).
/// </summary>
public class BbCommandItem : ComponentBase, IDisposable
{
    /// <summary>
    /// Registration index returned by the context. It stays -1 until OnInitialized registers the
    /// item, and OnParametersSet and Dispose act only when it is 0 or more.
    /// </summary>
    private int _index = -1;
    private int _filteredIndex = -1;  // Index in filtered list (for keyboard nav)
    private bool _isFocused;
    private string _itemId = string.Empty;
    private bool _isVisible = true;
    /// <summary>
    /// Set by HandleFocusChanged and consumed in OnAfterRenderAsync, so the scroll runs only after
    /// the focused markup has been rendered.
    /// </summary>
    private bool _shouldScrollIntoView;

    [CascadingParameter]
    public CommandContext? Context { get; set; }

    [CascadingParameter(Name = "CommandGroupId")]
    public string? GroupId { get; set; }

    [Inject]
    private IJSRuntime JS { get; set; } = null!;

    [Parameter]
    public string? Class { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    [Parameter]
    public RenderFragment ChildContent { get; set; } = null!;

    [Parameter]
    public RenderFragment? Icon { get; set; }

    [Parameter]
    public string? Value { get; set; }

    [Parameter]
    public bool Disabled { get; set; }

    [Parameter]
    public EventCallback OnSelect { get; set; }

    [Parameter]
    public string? SearchText { get; set; }

    /// <summary>
    /// The hover highlight is left out while the context reports keyboard navigation, so a resting
    /// mouse pointer does not show a second highlight beside the keyboard-focused item.
    /// </summary>
    private string CssClass => ClassNames.cn(
        "relative flex cursor-pointer select-none items-center rounded-sm px-2 py-1.5 text-sm outline-none",
        !Disabled && Context?.IsKeyboardNavigating != true ? "hover:bg-accent hover:text-accent-foreground" : null,
        Disabled ? "opacity-50 cursor-not-allowed" : null,
        _isFocused ? "bg-accent text-accent-foreground" : null,
        Class
    );

    protected override void OnInitialized()
    {
        // Throwing here leaves _index at -1, so Dispose later skips unregistering and
        // unsubscribing.
        if (Context == null)
        {
            throw new InvalidOperationException($"{nameof(BbCommandItem)} must be used within a {nameof(BbCommand)} component.");
        }

        // Register with parent context
        _index = Context.RegisterItem(Value, SearchText ?? Value ?? string.Empty, Disabled, OnSelect, GroupId);
        _itemId = Context.GetItemId(_index);

        // Subscribe to focus changes
        Context.OnFocusChanged += HandleFocusChanged;

        // Subscribe to search changes (for filtering)
        Context.OnSearchChanged += HandleSearchChanged;

        // Subscribe to keyboard navigation changes
        Context.OnKeyboardNavigationChanged += HandleKeyboardNavigationChanged;

        // Initial visibility and filtered index calculation
        UpdateVisibilityAndFilteredIndex();
    }

    protected override void OnParametersSet()
    {
        base.OnParametersSet();

        // Update metadata if parameters changed
        if (_index >= 0 && Context != null)
        {
            // On the first pass this also runs right after OnInitialized, so it re-sends the
            // values just registered; later calls keep the context's copy in step with new
            // parameters.
            Context.UpdateItem(_index, Value, SearchText ?? Value ?? string.Empty, Disabled, OnSelect, GroupId);
        }
    }

    private async Task HandleClick()
    {
        if (Disabled || Context == null)
        {
            return;
        }

        await Context.SelectItemByValueAsync(Value ?? string.Empty);
    }

    private void HandleMouseMove()
    {
        // Reset keyboard navigation mode when mouse actually moves
        // This is called by the container which tracks actual mouse movement vs hover
        Context?.OnMouseMove();
    }

    private void HandleMouseEnter()
    {
        // Only focus on mouse enter if we're not in keyboard navigation mode
        // The container's onmousemove handler will reset keyboard mode first if the mouse actually moved
        if (Context?.IsKeyboardNavigating == true)
        {
            return;
        }

        if (Disabled || Context == null || !_isVisible)
        {
            return;
        }

        // Focus this item on hover - use filtered index for context
        if (_filteredIndex >= 0)
        {
            // The focus index is a filtered position, the same kind of value HandleFocusChanged
            // compares against. An item at filtered position 2 sets focus 2, whatever its
            // registration index.
            Context.SetFocusedIndex(_filteredIndex);
        }
    }

    private void HandleFocusChanged(int previousIndex, int newIndex)
    {
        // Check if this item's filtered focus state changed
        if (_filteredIndex == previousIndex || _filteredIndex == newIndex)
        {
            // Only the item losing focus and the item gaining it re-render. For example, when
            // focus moves from 1 to 3, the items at filtered positions 1 and 3 update and the rest
            // stay untouched.
            var wasFocused = _isFocused;
            _isFocused = _filteredIndex == newIndex;

            // Scroll into view only when focus arrives via keyboard navigation
            if (_isFocused && !wasFocused && Context?.IsKeyboardNavigating == true)
            {
                _shouldScrollIntoView = true;
            }

            StateHasChanged();
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (_shouldScrollIntoView && _isFocused)
        {
            // Cleared before the awaits, so renders triggered while the JS call is pending do not
            // scroll again.
            _shouldScrollIntoView = false;

            try
            {
                // The module is imported and disposed for every scroll. Any failure, including a
                // disconnected circuit, is swallowed by the catch below.
                var elementUtilsModule = await JS.InvokeAsync<IJSObjectReference>(
                    "import",
                    "./_content/TorbeMex.Primitives/js/primitives/element-utils.js");
                await elementUtilsModule.InvokeVoidAsync("scrollIntoView", _itemId, "nearest", "instant");
                await elementUtilsModule.DisposeAsync();
            }
            catch
            {
                // Scrolling is best-effort
            }
        }
    }

    private void HandleSearchChanged()
    {
        UpdateVisibilityAndFilteredIndex();
        // Focus is cleared because filtered positions shift when the query changes, so the old
        // focus index may now belong to a different item.
        _isFocused = false;
        StateHasChanged();
    }

    private void HandleKeyboardNavigationChanged(bool isKeyboardNavigating)
    {
        // Re-render to toggle hover styles
        StateHasChanged();
    }

    private void UpdateVisibilityAndFilteredIndex()
    {
        if (Context == null)
        {
            _isVisible = false;
            _filteredIndex = -1;
            return;
        }

        var item = Context.GetItemByIndex(_index);
        if (item == null)
        {
            _isVisible = false;
            _filteredIndex = -1;
            return;
        }

        // A blank or whitespace query shows every item. Otherwise the context's FilterFunction
        // decides when it is set, and if not, a case-insensitive substring test on the item's
        // search text does. For example, "Open File" matches "file" but not "files".
        if (string.IsNullOrWhiteSpace(Context.SearchQuery))
        {
            _isVisible = true;
        }
        else if (Context.FilterFunction != null)
        {
            _isVisible = Context.FilterFunction(item, Context.SearchQuery);
        }
        else
        {
            _isVisible = item.SearchText?.Contains(Context.SearchQuery, StringComparison.OrdinalIgnoreCase) == true;
        }

        if (_isVisible)
        {
            // The filtered position is found with IndexOf in the context's filtered list. An item
            // absent from that list gets -1, which HandleMouseEnter then ignores.
            var filteredItems = Context.GetFilteredItems();
            _filteredIndex = filteredItems.IndexOf(item);
            return;
        }

        _filteredIndex = -1;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A filtered-out item renders nothing but stays registered and subscribed, so the next
        // search change can make it reappear.
        if (!_isVisible)
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "id", _itemId);
        builder.AddAttribute(2, "role", "option");
        // aria-selected and data-focused both follow the focus highlight, not a chosen value.
        builder.AddAttribute(3, "aria-selected", _isFocused ? "true" : "false");
        builder.AddAttribute(4, "aria-disabled", Disabled ? "true" : "false");
        builder.AddAttribute(5, "data-focused", _isFocused ? "true" : "false");
        builder.AddAttribute(6, "data-disabled", Disabled ? "true" : "false");
        builder.AddAttribute(7, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, HandleClick));
        builder.AddAttribute(8, "onmouseenter",
                EventCallback.Factory.Create<MouseEventArgs>(this, HandleMouseEnter));
        builder.AddAttribute(9, "onmousemove",
                EventCallback.Factory.Create<MouseEventArgs>(this, HandleMouseMove));
        builder.AddAttribute(10, "class", CssClass);
        // Added after the fixed attributes, so a caller attribute with the same name, such as
        // class or id, replaces the component's value.
        builder.AddMultipleAttributes(11, AdditionalAttributes);

        if (Icon != null)
        {
            builder.OpenElement(12, "span");
            builder.AddAttribute(13, "class", "mr-2 h-4 w-4 shrink-0 [&>svg]:h-4 [&>svg]:w-4");
            builder.AddContent(14, Icon);
            builder.CloseElement();
        }

        builder.AddContent(15, ChildContent);
        builder.CloseElement();
    }

    public void Dispose()
    {
        if (Context != null && _index >= 0)
        {
            Context.UnregisterItem(_index);
            // Removing the handlers keeps the context's events from calling into this disposed
            // component.
            Context.OnFocusChanged -= HandleFocusChanged;
            Context.OnSearchChanged -= HandleSearchChanged;
            Context.OnKeyboardNavigationChanged -= HandleKeyboardNavigationChanged;
        }
    }
}
