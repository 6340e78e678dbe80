using System.Diagnostics.CodeAnalysis;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace TorbeMex.Components;

/// <summary>
/// Represents the content dropdown panel for a NavigationMenu item.
/// Inspired by shadcn/ui NavigationMenu.
/// </summary>
public class BbNavigationMenuContent : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Content panel for one menu item; it renders only while that item is open, so its element
    /// reference and keyboard hooks are valid only during that time.
    /// </summary>
    private ElementReference _contentRef;
    private IJSObjectReference? _navModule;
    private IJSObjectReference? _keyboardCleanup;
    private DotNetObjectReference<BbNavigationMenuContent>? _dotNetRef;
    private bool _moduleLoaded;
    private bool _wasOpen;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Nothing is emitted while closed, which removes the element from the DOM; the closed
        // data-state value is therefore never rendered here.
        if (MenuItem?.IsOpen == true)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", CssClass);
            builder.AddAttribute(2, "role", "menu");
            // A null value makes Blazor omit the attribute, so the panel is only programmatically
            // focusable when keyboard navigation is on.
            builder.AddAttribute(3, "tabindex", IsKeyboardNavigationEnabled ? -1 : null);
            builder.AddAttribute(4, "data-state", MenuItem?.IsOpen == true ? "open" : "closed");
            builder.AddAttribute(5, "onmouseenter", EventCallback.Factory.Create<MouseEventArgs>(this, HandleMouseEnter));
            builder.AddAttribute(6, "onmouseleave", EventCallback.Factory.Create<MouseEventArgs>(this, HandleMouseLeave));
            builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClick));
            // Added after the fixed attributes so caller-supplied attributes with the same name
            // override them.
            builder.AddMultipleAttributes(8, AdditionalAttributes);
            builder.AddElementReferenceCapture(9, __value => _contentRef = __value);
            builder.AddContent(10, ChildContent);
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Gets or sets the parent navigation menu item.
    /// </summary>
    [CascadingParameter]
    public BbNavigationMenuItem? MenuItem { get; set; }

    /// <summary>
    /// Gets or sets the content to display in the panel.
    /// </summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Gets or sets additional CSS classes to apply to the content.
    /// </summary>
    [Parameter]
    public string? Class { get; set; }

    /// <summary>
    /// Gets or sets additional attributes to apply to the content element.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    protected override void OnInitialized()
    {
        // Registration lets the item reach this panel when the trigger's ArrowDown asks to focus
        // the first entry.
        MenuItem?.RegisterContent(this);
    }

    private bool IsKeyboardNavigationEnabled => MenuItem?.Menu?.EnableKeyboardNavigation == true;

    /// <summary>
    /// Keyboard setup follows open and close transitions, tracked by comparing the current state
    /// with the state seen on the previous render.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        var isOpen = MenuItem?.IsOpen == true;
        var wasOpen = _wasOpen;
        // Recorded even when keyboard navigation is off, so turning it on later does not look like
        // a fresh open; and before the awaits below, so a render during them is not a fresh open too.
        _wasOpen = isOpen;

        if (IsKeyboardNavigationEnabled)
        {
            // The module is imported lazily on the first open and kept for later opens; a failed
            // import leaves it null, so setup below is skipped.
            if (isOpen && !_moduleLoaded)
            {
                try
                {
                    _navModule = await JSRuntime.InvokeAsync<IJSObjectReference>(
                        "import", "./_content/TorbeMex.Components/js/navigation-menu.js");
                    _moduleLoaded = true;
                }
                catch
                {
                    // Silently fail if module can't be loaded
                }
            }

#pragma warning disable MA0004 // Task.ConfigureAwait not needed in Blazor synchronization context
            // Runs only on a closed-to-open transition so the JS listeners are attached once per
            // opening, after the panel element exists in the DOM.
            if (isOpen && !wasOpen && _navModule != null)
            {
                try
                {
                    // A new reference is created on each opening; the closing branch below
                    // disposes it.
                    _dotNetRef = DotNetObjectReference.Create(this);
                    _keyboardCleanup = await _navModule.InvokeAsync<IJSObjectReference>(
                        "setupKeyboardNavigation",
                        _contentRef,
                        _dotNetRef);

                    // Focus moves into the panel right after opening so arrow keys work without an
                    // extra Tab.
                    await _navModule.InvokeVoidAsync("navigateFirst", _contentRef);
                }
                catch
                {
                   // Silently fail keyboard setup
                }
            }
#pragma warning restore MA0004

#pragma warning disable MA0004 // Task.ConfigureAwait not needed in Blazor synchronization context
            // Cleanup when closing
            if (!isOpen && wasOpen && _keyboardCleanup != null)
            {
                // This opening's handles are taken before the awaits, so an opening that renders
                // during them keeps its own. The JS-side dispose runs before the handle is
                // released, since the handle is no longer usable afterwards.
                var keyboardCleanup = _keyboardCleanup;
                var dotNetRef = _dotNetRef;
                _keyboardCleanup = null;
                _dotNetRef = null;
                try
                {
                    await keyboardCleanup.InvokeVoidAsync("dispose");
                    await keyboardCleanup.DisposeAsync();
                    dotNetRef?.Dispose();
                }
                catch
                {
                   // Silently fail cleanup
                }
            }
#pragma warning restore MA0004
        }
    }

    /// <summary>
    /// Focuses the first focusable item in the content panel.
    /// </summary>
    internal async Task FocusFirstItemAsync()
    {
        // The panel can be asked to focus before its own render-time import has run, so the module
        // is loaded here too.
        if (!_moduleLoaded)
        {
            try
            {
                _navModule = await JSRuntime.InvokeAsync<IJSObjectReference>(
                    "import", "./_content/TorbeMex.Components/js/navigation-menu.js");
                _moduleLoaded = true;
            }
            catch
            {
                return;
            }
        }

        if (_navModule != null)
        {
            // If the panel is not rendered yet, _contentRef may not point at a live element.
            await _navModule.InvokeVoidAsync("navigateFirst", _contentRef);
        }
    }

    /// <summary>
    /// Called from JavaScript when Escape key is pressed.
    /// </summary>
    [JSInvokable]
    public async Task HandleEscapeKey()
    {
        // The panel closes first, then focus returns to the trigger so keyboard users do not lose
        // their place.
        if (MenuItem != null)
        {
            MenuItem.IsOpen = false;
            await MenuItem.FocusTriggerAsync();
        }
    }

    private void HandleMouseEnter()
    {
        if (MenuItem != null)
        {
            // Moving from the trigger into the panel fires the trigger's mouse leave; cancelling
            // the timer here keeps the panel open.
            MenuItem.CancelCloseTimer();
            MenuItem.IsOpen = true;
        }
    }

    private void HandleMouseLeave()
    {
        MenuItem?.StartCloseTimer();
    }

    private void HandleClick()
    {
        // Close menu when a link is clicked
        if (MenuItem != null)
        {
            // Any click inside the panel closes it, not only clicks on links.
            MenuItem.IsOpen = false;
        }
    }

    private string CssClass => ClassNames.cn(
        "absolute left-0 top-full mt-1.5 w-max z-50",
        "rounded-md border bg-popover text-popover-foreground shadow-lg",
        "outline-none ring-0 focus:outline-none focus:ring-0 focus-visible:outline-none focus-visible:ring-0 focus-within:bg-popover",
        "data-[state=open]:animate-in data-[state=closed]:animate-out",
        "data-[state=closed]:fade-out-0 data-[state=open]:fade-in-0",
        "data-[state=closed]:zoom-out-95 data-[state=open]:zoom-in-95",
        Class);

    /// <inheritdoc />
    public async ValueTask DisposeAsync()
    {
        // The close path may already have cleared this handle, so disposal only cleans up
        // listeners that are still attached.
        if (_keyboardCleanup != null)
        {
            try
            {
                await _keyboardCleanup.InvokeVoidAsync("dispose");
                await _keyboardCleanup.DisposeAsync();
            }
            catch
            {
                // Silently fail during disposal
            }
        }

        if (_navModule != null)
        {
            try
            {
                await _navModule.DisposeAsync();
            }
            catch (JSDisconnectedException)
            {
                // JS runtime already gone — safe to ignore during disposal
            }
            catch (TaskCanceledException)
            {
                // Pending async work cancelled during disposal — safe to ignore
            }
            catch (ObjectDisposedException)
            {
                // Already disposed — safe to ignore
            }
        }

        // Released last, after the JS side that calls back into this component has been torn down.
        _dotNetRef?.Dispose();
    }

    [Inject]
    private IJSRuntime JSRuntime { get; set; } = default!;
}
