using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace TorbeMex.Components;

/// <summary>
/// Represents an individual item within a NavigationMenu.
/// Can contain a trigger, content, or a direct link.
/// </summary>
public class BbNavigationMenuItem : ComponentBase
{
    /// <summary>
    /// Set by the child trigger and content on initialization; if there are several, the last one
    /// to register wins.
    /// </summary>
    private BbNavigationMenuTrigger? _trigger;
    private BbNavigationMenuContent? _content;
    /// <summary>
    /// Stands for the Value when none is given, so such an item opens and closes on its own.
    /// </summary>
    private readonly string _autoValue = Guid.NewGuid().ToString("N");

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "li");
        builder.AddAttribute(1, "class", CssClass);
        builder.AddMultipleAttributes(2, AdditionalAttributes);
        builder.OpenComponent<CascadingValue<BbNavigationMenuItem>>(3);
        builder.AddAttribute(4, "Value", this);
        // IsFixed is valid because the cascaded value is this same instance for the item's
        // lifetime.
        builder.AddAttribute(5, "IsFixed", true);
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(childBuilder =>
        {
            childBuilder.AddContent(7, ChildContent);
        }));
        builder.CloseComponent();
        builder.CloseElement();

    }

    /// <summary>
    /// Gets or sets the parent navigation menu.
    /// </summary>
    [CascadingParameter]
    public BbNavigationMenu? Menu { get; set; }

    /// <summary>
    /// Gets or sets the content of the navigation menu item.
    /// </summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Gets or sets the unique value identifier for this item.
    /// </summary>
    [Parameter]
    public string? Value { get; set; }

    /// <summary>
    /// Gets or sets additional CSS classes to apply to the navigation menu item.
    /// </summary>
    [Parameter]
    public string? Class { get; set; }

    /// <summary>
    /// Gets or sets additional attributes to apply to the navigation menu item element.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Gets or sets whether this item is currently open.
    /// </summary>
    internal bool IsOpen
    {
        // Open state lives on the menu as one ActiveItem value, so opening one item closes the
        // others. Items with the same Value share one open state; each item without one has its own.
        get => Menu?.ActiveItem == (Value ?? _autoValue);
        set
        {
            if (Menu != null)
            {
                // Closing sets ActiveItem to null even when another item is active, so closing any
                // item closes the whole menu.
                Menu.ActiveItem = value ? Value ?? _autoValue : null;
            }
        }
    }

    /// <summary>
    /// Registers the trigger component with this item.
    /// </summary>
    internal void RegisterTrigger(BbNavigationMenuTrigger trigger)
    {
        _trigger = trigger;
    }

    /// <summary>
    /// Registers the content component with this item.
    /// </summary>
    internal void RegisterContent(BbNavigationMenuContent content)
    {
        _content = content;
    }

    /// <summary>
    /// Focuses the trigger button for this item.
    /// </summary>
    internal async Task FocusTriggerAsync()
    {
        if (_trigger != null)
        {
            await _trigger.FocusAsync();
        }
    }

    /// <summary>
    /// Focuses the first focusable item in the content panel.
    /// </summary>
    internal async Task FocusFirstContentItemAsync()
    {
        if (_content != null)
        {
            await _content.FocusFirstItemAsync();
        }
    }

    /// <summary>
    /// Toggles the open state of this item.
    /// </summary>
    internal void Toggle()
    {
        // Without a parent menu IsOpen is always false and this has no effect.
        IsOpen = !IsOpen;
    }

    /// <summary>
    /// Starts the close timer (delegates to menu).
    /// </summary>
    internal void StartCloseTimer()
    {
        // The timer belongs to the menu and is shared by all items, so leaving one item and
        // entering another cancels a pending close.
        Menu?.StartCloseTimer();
    }

    /// <summary>
    /// Cancels the close timer (delegates to menu).
    /// </summary>
    internal void CancelCloseTimer()
    {
        Menu?.CancelCloseTimer();
    }

    /// <summary>
    /// An open item is raised above its neighbours so its absolutely positioned panel overlaps
    /// them.
    /// </summary>
    private string CssClass => ClassNames.cn(
        "relative",
        IsOpen ? "z-50" : null,
        Class);
}
