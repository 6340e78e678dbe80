using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using TorbeMex.Primitives.Services;

namespace TorbeMex.Primitives.Dialog;

/// <summary>
/// The dialog panel, rendered while the dialog is open and labelled by its title and description.
/// While a modal dialog is open it keeps focus inside and locks body scrolling; Escape closes it
/// unless <see cref="CloseOnEscape"/> is false.
/// </summary>
public class BbDialogContent : ComponentBase, IAsyncDisposable
{
    private readonly string instanceId = Guid.NewGuid().ToString("N");
    private ElementReference element;
    private IAsyncDisposable? focusTrap;
    private IJSObjectReference? portalModule;
    private IJSObjectReference? scrollLock;
    private IJSObjectReference? escapeModule;
    private DotNetObjectReference<BbDialogContent>? dotNetRef;
    private bool active;

    [CascadingParameter]
    private BbDialog Dialog { get; set; } = default!;

    [Inject]
    private IJSRuntime JS { get; set; } = default!;

    [Inject]
    private IFocusManager FocusManager { get; set; } = default!;

    /// <summary>
    /// Gets or sets the panel's content.
    /// </summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Gets or sets whether Escape closes the dialog. Defaults to true.
    /// </summary>
    [Parameter]
    public bool CloseOnEscape { get; set; } = true;

    /// <summary>
    /// Gets or sets whether focus stays inside a modal dialog. Defaults to true.
    /// </summary>
    [Parameter]
    public bool TrapFocus { get; set; } = true;

    /// <summary>
    /// Gets or sets where focus goes when the dialog opens.
    /// </summary>
    [Parameter]
    public FocusTrapInitialFocus InitialFocus { get; set; }

    /// <summary>
    /// Gets or sets the element focused on opening when <see cref="InitialFocus"/> is Element.
    /// </summary>
    [Parameter]
    public ElementReference? InitialFocusElement { get; set; }

    /// <summary>
    /// Gets or sets whether the body stops scrolling while a modal dialog is open. Defaults to true.
    /// </summary>
    [Parameter]
    public bool LockScroll { get; set; } = true;

    /// <summary>
    /// Gets or sets the callback raised when Escape is pressed while this dialog is the topmost.
    /// </summary>
    [Parameter]
    public EventCallback<KeyboardEventArgs> OnEscapeKeyDown { get; set; }

    /// <summary>
    /// Gets or sets additional HTML attributes splatted onto the panel (they win over its own).
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!Dialog.IsOpen)
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "id", Dialog.ContentId);
        builder.AddAttribute(2, "role", "dialog");
        builder.AddAttribute(3, "aria-modal", Dialog.Modal ? "true" : null);
        builder.AddAttribute(4, "aria-labelledby", Dialog.TitleId);
        builder.AddAttribute(5, "aria-describedby", Dialog.DescriptionId);
        builder.AddAttribute(6, "data-state", "open");
        builder.AddAttribute(7, "tabindex", "-1");
        builder.AddMultipleAttributes(8, AdditionalAttributes);
        builder.AddElementReferenceCapture(9, value => element = value);
        builder.AddContent(10, ChildContent);
        builder.CloseElement();
    }

    /// <inheritdoc />
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (Dialog.IsOpen && !active)
        {
            // Set before the first await so a render during setup does not start a second one.
            active = true;
            try
            {
                if (TrapFocus && Dialog.Modal)
                {
                    focusTrap = await FocusManager.TrapFocus(element, InitialFocus, InitialFocusElement);
                }

                if (LockScroll && Dialog.Modal)
                {
                    portalModule ??= await JS.InvokeAsync<IJSObjectReference>("import", "./_content/TorbeMex.Primitives/js/primitives/portal.js");
                    scrollLock = await portalModule.InvokeAsync<IJSObjectReference>("lockBodyScroll");
                }

                escapeModule ??= await JS.InvokeAsync<IJSObjectReference>("import", "./_content/TorbeMex.Primitives/js/primitives/escape-keydown.js");
                dotNetRef ??= DotNetObjectReference.Create(this);
                await escapeModule.InvokeVoidAsync("initialize", dotNetRef, instanceId);
            }
            catch (JSDisconnectedException)
            {
                // The page is gone; there is nothing to set up.
            }
        }
        else if (!Dialog.IsOpen && active)
        {
            await ReleaseAsync();
        }
    }

    /// <summary>
    /// Called from JavaScript when Escape is pressed and this dialog is the topmost layer.
    /// </summary>
    [JSInvokable]
    public async Task JsOnEscapeKey()
    {
        await OnEscapeKeyDown.InvokeAsync(new KeyboardEventArgs { Key = "Escape", Code = "Escape" });
        if (CloseOnEscape)
        {
            await Dialog.SetOpen(false);
        }
    }

    private async Task ReleaseAsync()
    {
        active = false;
        try
        {
            if (focusTrap != null)
            {
                await focusTrap.DisposeAsync();
            }

            if (scrollLock != null)
            {
                // lockBodyScroll returned the function that releases the lock; "apply" calls it.
                await scrollLock.InvokeVoidAsync("apply");
                await scrollLock.DisposeAsync();
            }

            if (escapeModule != null)
            {
                await escapeModule.InvokeVoidAsync("dispose", instanceId);
            }
        }
        catch (JSDisconnectedException)
        {
            // The page is gone, and its listeners with it.
        }

        focusTrap = null;
        scrollLock = null;
    }

    /// <inheritdoc />
    public async ValueTask DisposeAsync()
    {
        if (active)
        {
            await ReleaseAsync();
        }

        try
        {
            if (portalModule != null)
            {
                await portalModule.DisposeAsync();
            }

            if (escapeModule != null)
            {
                await escapeModule.DisposeAsync();
            }
        }
        catch (JSDisconnectedException)
        {
            // The page is gone, and the modules with it.
        }

        dotNetRef?.Dispose();
    }
}
