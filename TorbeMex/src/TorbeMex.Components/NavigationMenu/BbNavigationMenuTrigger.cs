using System.Diagnostics.CodeAnalysis;
using TorbeMex.Icons.Lucide.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace TorbeMex.Components;

/// <summary>
/// Represents the trigger button for opening a NavigationMenu content panel.
/// Inspired by shadcn/ui NavigationMenu.
/// </summary>
public class BbNavigationMenuTrigger : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// The keys HandleKeyDown acts on; the script keeps their browser default from running.
    /// </summary>
    private static readonly string[] HandledKeys = ["ArrowRight", "ArrowLeft", "ArrowDown", "ArrowUp", "Enter", " ", "Escape"];

    /// <summary>
    /// Stays -1 when there is no parent menu, which turns off arrow-key movement between triggers.
    /// </summary>
    private int _triggerIndex = -1;
    private ElementReference _buttonRef;
    private IJSObjectReference? _navModule;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", CssClass);
        builder.AddAttribute(3, "data-state", MenuItem?.IsOpen == true ? "open" : "closed");
        builder.AddAttribute(4, "aria-haspopup", "menu");
        builder.AddAttribute(5, "aria-expanded", MenuItem?.IsOpen == true ? "true" : "false");
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClick));
        builder.AddAttribute(7, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
        builder.AddAttribute(9, "onmouseenter", EventCallback.Factory.Create<MouseEventArgs>(this, HandleMouseEnter));
        builder.AddAttribute(10, "onmouseleave", EventCallback.Factory.Create<MouseEventArgs>(this, HandleMouseLeave));
        builder.AddMultipleAttributes(11, AdditionalAttributes);
        builder.AddElementReferenceCapture(12, __value => _buttonRef = __value);
        builder.AddContent(13, ChildContent);
        builder.AddMarkupContent(14, "\n    ");
        builder.OpenComponent<LucideIcon>(15);
        builder.AddAttribute(16, "Name", "chevron-down");
        builder.AddAttribute(17, "Class", ChevronCssClass);
        builder.CloseComponent();
        builder.CloseElement();

    }

    /// <summary>
    /// Gets or sets the parent navigation menu item.
    /// </summary>
    [CascadingParameter]
    public BbNavigationMenuItem? MenuItem { get; set; }

    /// <summary>
    /// Gets or sets the parent navigation menu.
    /// </summary>
    [CascadingParameter]
    public BbNavigationMenu? Menu { get; set; }

    /// <summary>
    /// Gets or sets the trigger content.
    /// </summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Gets or sets additional CSS classes to apply to the trigger.
    /// </summary>
    [Parameter]
    public string? Class { get; set; }

    /// <summary>
    /// Gets or sets additional attributes to apply to the trigger element.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Gets the element reference for the trigger button.
    /// </summary>
    internal ElementReference ButtonRef => _buttonRef;


    [Inject]
    private IJSRuntime JSRuntime { get; set; } = default!;

    protected override void OnInitialized()
    {
        // Register trigger with menu for centralized keyboard navigation
        if (Menu != null)
        {
            // The button reference is still empty at initialization; this only reserves a slot,
            // and the slot is filled after the first render.
            _triggerIndex = Menu.RegisterTrigger(_buttonRef);
        }

        // Also register with menu item
        MenuItem?.RegisterTrigger(this);
    }

    protected override void OnAfterRender(bool firstRender)
    {
        // After first render, update menu with actual element reference
        if (firstRender && Menu != null && _triggerIndex >= 0)
        {
            // Access the menu's internal trigger list directly
            var triggerRefsField = typeof(BbNavigationMenu).GetField(
                "_triggerRefs",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

            // Reaches the menu's private list by field name; if that field is renamed or changes
            // type, the pattern fails and the slot keeps its empty reference.
            if (triggerRefsField?.GetValue(Menu) is List<ElementReference> triggerRefs &&
                _triggerIndex < triggerRefs.Count)
            {
                triggerRefs[_triggerIndex] = _buttonRef;
            }
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            await EnsureModuleLoaded();

            if (_navModule != null)
            {
                // Only these keys lose their browser default, and from the first press on; Tab
                // and the rest keep theirs.
                await _navModule.InvokeVoidAsync("preventKeys", _buttonRef, HandledKeys);
            }
        }
    }

    private void HandleClick()
    {
        // Click opens the menu
        if (MenuItem != null && !MenuItem.IsOpen)
        {
            MenuItem.IsOpen = true;
        }
    }

    private async Task HandleKeyDown(KeyboardEventArgs args)
    {
        // Use JS-based centralized focus management
        switch (args.Key)
        {
            case "ArrowRight":
                await FocusTriggerAtOffset(1);
                break;
            case "ArrowLeft":
                await FocusTriggerAtOffset(-1);
                break;
            case "ArrowDown":
                if (MenuItem != null)
                {
                    MenuItem.CancelCloseTimer();
                    // Open menu and focus first item
                    MenuItem.IsOpen = true;
                    // Opening renders the panel asynchronously, and the wait gives it time to
                    // exist before focus moves into it.
                    await Task.Delay(50); // Small delay for render
                    await MenuItem.FocusFirstContentItemAsync();
                }
                break;
            case "ArrowUp":
                // ArrowUp does nothing on trigger (only works in content)
                break;
            case "Enter":
            case " ":
                // Their prevented default stops Space from scrolling the page and keeps Enter from
                // triggering the button's click, which would open the panel again right after a
                // toggle closed it.
                MenuItem?.Toggle();
                break;
            case "Escape":
                if (MenuItem != null)
                {
                    MenuItem.IsOpen = false;
                }
                break;
        }
    }

    private async Task FocusTriggerAtOffset(int offset)
    {
        if (Menu == null || _triggerIndex < 0)
        {
            return;
        }

        // Moves with wraparound; with 3 triggers, ArrowLeft from index 0 goes to 2 and ArrowRight
        // from 2 goes to 0.
        var targetIndex = _triggerIndex + offset;

        // Wrap around
        if (targetIndex < 0)
        {
            targetIndex = Menu.TriggerCount - 1;
        }
        else if (targetIndex >= Menu.TriggerCount)
        {
            targetIndex = 0;
        }

        // A missing reference means the target cannot be focused, and the key press then does
        // nothing.
        var targetRef = Menu.GetTriggerAt(targetIndex);
        if (targetRef.HasValue)
        {
            // Ensure JS module is loaded
            await EnsureModuleLoaded();

            if (_navModule != null)
            {
                await _navModule.InvokeVoidAsync("focusElement", targetRef.Value);
            }
        }
    }

    private async Task EnsureModuleLoaded()
    {
        if (_navModule == null)
        {
            try
            {
                // A failed import leaves the module null, so this is retried on the next call.
                _navModule = await JSRuntime.InvokeAsync<IJSObjectReference>(
                    "import", "./_content/TorbeMex.Components/js/navigation-menu.js");
            }
            catch
            {
                // Silently fail if module can't be loaded
            }
        }
    }

    private void HandleMouseEnter()
    {
        // Open on hover
        if (MenuItem != null)
        {
            MenuItem.CancelCloseTimer();
            MenuItem.IsOpen = true;
        }
    }

    private void HandleMouseLeave()
    {
        // Close on mouse leave (with delay via menu's timer)
        MenuItem?.StartCloseTimer();
    }

    /// <summary>
    /// Releases the script module.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (_navModule != null)
        {
            try
            {
                await _navModule.DisposeAsync();
            }
            catch (JSDisconnectedException)
            {
                // Circuit gone; nothing to release
            }
        }
    }

    /// <summary>
    /// Focuses the trigger button.
    /// </summary>
    internal async Task FocusAsync()
    {
        // Ensure JS module is loaded
        await EnsureModuleLoaded();

        if (_navModule != null)
        {
            await _navModule.InvokeVoidAsync("focusElement", _buttonRef);
        }
    }

    /// <summary>
    /// The open style comes from data-state, so it follows ActiveItem without any extra class
    /// switching.
    /// </summary>
    private string CssClass => ClassNames.cn(
        "group inline-flex h-10 w-max items-center justify-center rounded-md bg-background px-4 py-2 text-sm font-medium",
        "transition-colors hover:bg-accent hover:text-accent-foreground",
        "focus:bg-accent focus:text-accent-foreground focus-visible:outline-none focus-visible:ring-2 focus-visible:ring-ring focus-visible:ring-offset-2",
        "disabled:pointer-events-none disabled:opacity-50",
        "data-[state=open]:bg-accent/50",
        Class);

    private string ChevronCssClass => ClassNames.cn(
        "relative top-[1px] ml-1 h-3 w-3 transition duration-200",
        MenuItem?.IsOpen == true ? "rotate-180" : null);
}
