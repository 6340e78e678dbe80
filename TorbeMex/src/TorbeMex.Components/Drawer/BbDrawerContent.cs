namespace TorbeMex.Components;

using TorbeMex.Primitives;
using TorbeMex.Primitives.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Threading.Tasks;

/// <summary>
/// Drawer content container with animations, optional drag handle, and automatic overlay.
/// </summary>
/// <remarks>
/// <para>
/// Includes optional drag handle indicator commonly used for bottom drawers (mobile/touch UX).
/// Uses the TorbeMex.Primitives portal module for body scroll locking.
/// </para>
/// <para><strong>Usage:</strong></para>
/// <code>
/// &lt;BbDrawerContent ShowHandle="true"&gt;
///     &lt;BbDrawerHeader&gt;
///         &lt;BbDrawerTitle&gt;Edit Profile&lt;/BbDrawerTitle&gt;
///     &lt;/BbDrawerHeader&gt;
///     &lt;BbDrawerFooter&gt;
///         &lt;BbButton&gt;Save&lt;/BbButton&gt;
///     &lt;/BbDrawerFooter&gt;
/// &lt;/BbDrawerContent&gt;
/// </code>
/// </remarks>
public class BbDrawerContent : ComponentBase, IAsyncDisposable
{
    private ElementReference _contentRef;
    private IAsyncDisposable? _focusTrap;
    private IJSObjectReference? _portalModule;
    private IJSObjectReference? _scrollLockCleanup;
    private IJSObjectReference? _escapeModule;
    private DotNetObjectReference<BbDrawerContent>? _dotNetRef;
    private bool _isInitialized;
    private bool _disposed;
    private string _instanceId = Guid.NewGuid().ToString("N");

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Nothing renders while closed, so the content element and its reference exist only while
        // the drawer is open.
        if (Context?.IsOpen == true)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "fixed inset-0 z-50 bg-black/80 data-[state=open]:animate-in data-[state=closed]:animate-out data-[state=closed]:fade-out-0 data-[state=open]:fade-in-0");
            builder.AddAttribute(2, "data-state", "open");
            // The overlay is a sibling of the panel, not its parent, so clicks inside the panel
            // never reach this handler.
            builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOverlayClick));
            builder.CloseElement();

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", CssClass);
            builder.AddAttribute(6, "data-state", "open");
            builder.AddAttribute(7, "role", "dialog");
            builder.AddAttribute(8, "aria-modal", "true");
            builder.AddAttribute(9, "tabindex", "-1");
            builder.AddMultipleAttributes(10, AdditionalAttributes);
            // The reference is filled during render and is usable only in OnAfterRenderAsync,
            // which is where the focus trap reads it.
            builder.AddElementReferenceCapture(11, value => _contentRef = value);
            if (ShowHandle)
            {
                builder.AddMarkupContent(12, "<div class=\"mx-auto mt-4 h-2 w-[100px] rounded-full bg-muted\"></div>");
            }
            builder.AddContent(13, ChildContent);
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Gets the drawer context from the parent BbDrawer component.
    /// </summary>
    [CascadingParameter]
    public BbDrawer? Context { get; set; }

    /// <summary>
    /// Gets or sets additional CSS classes to be applied to the drawer content container.
    /// </summary>
    [Parameter]
    public string? Class { get; set; }

    /// <summary>
    /// Gets or sets arbitrary attributes to be applied to the root div element,
    /// such as id, data-* and aria-* attributes.
    /// </summary>
    /// <remarks>
    /// This parameter uses Blazor's CaptureUnmatchedValues feature to automatically collect
    /// any additional attributes that are not matched to component parameters and splat them
    /// onto the root div element.
    /// </remarks>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Gets or sets whether to show the drag handle indicator at the top of the drawer.
    /// Commonly used for bottom drawers to indicate they can be dismissed by dragging.
    /// Default is true.
    /// </summary>
    [Parameter]
    public bool ShowHandle { get; set; } = true;

    /// <summary>
    /// Gets or sets the child content to be rendered within the drawer content container.
    /// </summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Gets or sets whether to trap focus within the drawer when open.
    /// Prevents focus from leaving the drawer content area.
    /// Default is true.
    /// </summary>
    /// <remarks>
    /// When enabled, focus will cycle between focusable elements in the drawer content.
    /// Press Tab at the end to return to the first element, or Shift+Tab at the start to jump to the last.
    /// </remarks>
    [Parameter]
    public bool TrapFocus { get; set; } = true;

    /// <summary>
    /// Gets or sets the initial focus target when TrapFocus is enabled.
    /// </summary>
    /// <remarks>
    /// Specifies which element should receive focus when the drawer opens:
    /// - FirstFocusable: First focusable element in the drawer content
    /// - LastFocusable: Last focusable element in the drawer content
    /// - Element: Specific element provided via InitialFocusElement parameter
    /// - None: Don't move focus automatically
    /// </remarks>
    [Parameter]
    public FocusTrapInitialFocus InitialFocus { get; set; }

    /// <summary>
    /// Gets or sets the specific element to focus when InitialFocus is Element.
    /// Only used when InitialFocus is Element.
    /// </summary>
    /// <remarks>
    /// Provide an ElementReference to a specific element in the drawer content.
    /// This element will receive focus when the drawer opens (if TrapFocus is enabled).
    /// </remarks>
    [Parameter]
    public ElementReference? InitialFocusElement { get; set; }

    /// <summary>
    /// Gets or sets whether to lock body scroll when drawer is open.
    /// Prevents background scrolling while the drawer is visible.
    /// Default is true.
    /// </summary>
    [Parameter]
    public bool LockScroll { get; set; } = true;

    /// <summary>
    /// Gets or sets whether the drawer can be closed by pressing Escape key.
    /// Default is true.
    /// </summary>
    [Parameter]
    public bool CloseOnEscape { get; set; } = true;

    [Inject]
    private IJSRuntime JS { get; set; } = default!;

    [Inject]
    private IFocusManager FocusManager { get; set; } = default!;

    /// <summary>
    /// Handles overlay click to close drawer.
    /// </summary>
    private async Task HandleOverlayClick()
    {
        if (Context != null)
        {
            await Context.SetOpen(false);
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Setup runs once for each opening; _isInitialized is set first so a render that happens
        // during the awaits below does not start a second setup.
        if (Context?.IsOpen == true && !_isInitialized)
        {
            _isInitialized = true;

            if (TrapFocus)
            {
                try
                {
                    // This is called after render so that _contentRef points at the element now in
                    // the page.
                    _focusTrap = await FocusManager.TrapFocus(_contentRef, this.InitialFocus, InitialFocusElement);
                }
                catch (Exception ex) when (ex is JSDisconnectedException or TaskCanceledException or ObjectDisposedException or InvalidOperationException)
                {
                    // Ignore - JS/timing/state issues are non-critical
                }
            }

            if (LockScroll)
            {
                try
                {
                    // Import scroll lock from portal module for consistency
                    _portalModule ??= await JS.InvokeAsync<IJSObjectReference>("import",
                        "./_content/TorbeMex.Primitives/js/primitives/portal.js");
                    // lockBodyScroll returns a handle whose "apply" restores scrolling, and
                    // CleanupAsync calls it.
                    _scrollLockCleanup = await _portalModule.InvokeAsync<IJSObjectReference>("lockBodyScroll");
                }
                catch (Exception ex) when (ex is JSDisconnectedException or TaskCanceledException or ObjectDisposedException or InvalidOperationException)
                {
                    // Ignore - JS/timing/state issues are non-critical
                }
            }

            // The escape listener is set up even when CloseOnEscape is false; JsOnEscapeKey checks
            // the flag when the key is pressed.
            try
            {
                _escapeModule ??= await JS.InvokeAsync<IJSObjectReference>("import",
                    "./_content/TorbeMex.Primitives/js/primitives/escape-keydown.js");
                // The .NET reference lets the escape script call JsOnEscapeKey; the instance id
                // keeps this drawer's listener separate from other open drawers.
                _dotNetRef = DotNetObjectReference.Create(this);
                await _escapeModule.InvokeVoidAsync("initialize", _dotNetRef, _instanceId);
            }
            catch (Exception ex) when (ex is JSDisconnectedException or TaskCanceledException or ObjectDisposedException or InvalidOperationException)
            {
                // Ignore - JS/timing/state issues are non-critical
            }

            // Closed during the awaits above: the cleanup has already run, so this setup's pieces
            // are released here.
            if (Context?.IsOpen != true)
            {
                await CleanupAsync();
            }
        }
        else if (Context?.IsOpen != true && _isInitialized)
        {
            await CleanupAsync();
        }
    }

    /// <summary>
    /// Called from JavaScript when Escape key is pressed.
    /// </summary>
    [JSInvokable]
    public async Task JsOnEscapeKey()
    {
        // Escape presses that arrive after disposal, or with no parent drawer, are dropped.
        if (_disposed || Context == null) return;

        if (CloseOnEscape)
        {
            await Context.SetOpen(false);
        }
    }

    /// <summary>
    /// Each step swallows its own errors so one failed JS call does not stop the remaining
    /// teardown; this method can run both on close and on dispose.
    /// </summary>
    /// <remarks>
    /// The pieces are taken, and a new instance id drawn, before the first await, so an opening
    /// that renders during the awaits sets itself up in full and this cleanup releases only what
    /// it took.
    /// </remarks>
    private async Task CleanupAsync()
    {
        var focusTrap = _focusTrap;
        var scrollLockCleanup = _scrollLockCleanup;
        var dotNetRef = _dotNetRef;
        var instanceId = _instanceId;
        _focusTrap = null;
        _scrollLockCleanup = null;
        _dotNetRef = null;
        _instanceId = Guid.NewGuid().ToString("N");
        _isInitialized = false;

        if (focusTrap != null)
        {
            try { await focusTrap.DisposeAsync(); } catch { }
        }

        if (scrollLockCleanup != null)
        {
            try { await scrollLockCleanup.InvokeVoidAsync("apply"); await scrollLockCleanup.DisposeAsync(); } catch { }
        }

        if (_escapeModule != null)
        {
            // The escape module is kept after close so a later opening reuses it; only the
            // listener for this instance is removed.
            try { await _escapeModule.InvokeVoidAsync("dispose", instanceId); } catch { }
        }

        // Disposed after the listener is removed so JS stops calling into a released reference.
        dotNetRef?.Dispose();
    }

    public async ValueTask DisposeAsync()
    {
        // Set first so an Escape call arriving while disposal awaits is ignored.
        _disposed = true;

        // Suppress finalization since we're explicitly disposing (CA1816 compliance)
        GC.SuppressFinalize(this);

        // Cleanup runs before the modules are disposed, because it still calls into the escape
        // module.
        await CleanupAsync();

        if (_portalModule != null)
        {
            try
            {
                await _portalModule.DisposeAsync();
            }
            catch (Exception ex) when (ex is JSDisconnectedException or TaskCanceledException or ObjectDisposedException)
            {
                // Ignore - expected during cleanup
            }
        }

        if (_escapeModule != null)
        {
            try
            {
                await _escapeModule.DisposeAsync();
            }
            catch (Exception ex) when (ex is JSDisconnectedException or TaskCanceledException or ObjectDisposedException)
            {
                // Ignore - expected during cleanup
            }
        }

        _dotNetRef?.Dispose();
    }

    /// <summary>
    /// Gets the CSS classes based on drawer direction.
    /// </summary>
    private string DirectionClasses
    {
        get
        {
            // With no parent drawer the panel defaults to sliding from the bottom.
            var direction = Context?.Direction ?? DrawerDirection.Bottom;

            return direction switch
            {
                DrawerDirection.Top => "inset-x-0 top-0 border-b data-[state=open]:slide-in-from-top data-[state=closed]:slide-out-to-top",
                DrawerDirection.Bottom => "inset-x-0 bottom-0 border-t data-[state=open]:slide-in-from-bottom data-[state=closed]:slide-out-to-bottom",
                DrawerDirection.Left => "inset-y-0 left-0 h-full w-3/4 border-r data-[state=open]:slide-in-from-left data-[state=closed]:slide-out-to-left sm:max-w-sm",
                DrawerDirection.Right => "inset-y-0 right-0 h-full w-3/4 border-l data-[state=open]:slide-in-from-right data-[state=closed]:slide-out-to-right sm:max-w-sm",
                _ => "inset-x-0 bottom-0 border-t data-[state=open]:slide-in-from-bottom data-[state=closed]:slide-out-to-bottom"
            };
        }
    }

    /// <summary>
    /// Gets the complete CSS class string for the drawer content container.
    /// </summary>
    private string CssClass => ClassNames.cn(
        "fixed z-50 gap-4 bg-background p-6 shadow-lg transition ease-in-out",
        "data-[state=open]:animate-in data-[state=closed]:animate-out data-[state=closed]:duration-300 data-[state=open]:duration-500",
        DirectionClasses,
        Class);
}
