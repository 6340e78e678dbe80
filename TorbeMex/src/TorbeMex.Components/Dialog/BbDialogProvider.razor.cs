/*
 * Shows every dialog held by DialogService as a keyed wrapper, and re-renders whenever the service
 * raises OnChange. Each wrapper holds a backdrop and a container whose role is set by dialog type,
 * and the container holds the matching internal dialog component. After each render, new wrappers
 * are moved to the end of the body, and then JavaScript state is synced. The first render with
 * dialogs traps focus on the topmost container, locks body scroll and registers an Escape
 * listener. Later renders move the trap when the topmost dialog changes, and a render with no
 * dialogs tears everything down through CleanupJsAsync. Escape and backdrop clicks share
 * TryBackdropClose, and disposal unsubscribes, cleans up and cancels whatever dialogs remain.
 */
using TorbeMex.Components.Components.Dialog.Internals;
using TorbeMex.Primitives.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace TorbeMex.Components;

/// <summary>
/// Renders all active imperative dialogs managed by <see cref="DialogService"/>.
/// </summary>
public class BbDialogProvider : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Shared by every container; GetDialogContainerClass appends one max-width class, so a Large
    /// component dialog ends with "zoom-in-95 max-w-2xl".
    /// </summary>
    private const string DialogContainerBaseClass =
        "fixed left-[50%] top-[50%] z-50 grid w-full translate-x-[-50%] translate-y-[-50%] gap-4 border bg-background p-6 shadow-lg sm:rounded-lg animate-in fade-in-0 zoom-in-95";

    [Inject]
    private IJSRuntime JSRuntime { get; set; } = default!;

    [Inject]
    private IFocusManager FocusManager { get; set; } = default!;

    [Inject]
    private DialogService DialogService { get; set; } = default!;

    /// <summary>
    /// Dialog Id to its container element, written by the element capture in BuildRenderTree and
    /// read by TrapFocusOnTopmostAsync. Entries are removed only when CleanupJsAsync clears the
    /// map.
    /// </summary>
    private readonly Dictionary<string, ElementReference> contentRefs = new();
    /// <summary>
    /// Dialog elements rendered for the first time, still to be moved to the end of the body.
    /// </summary>
    private readonly List<ElementReference> newDialogs = new();
    /// <summary>
    /// Per-instance key handed to the Escape script at initialize and at dispose, so this provider
    /// registers and removes its own listener.
    /// </summary>
    private readonly string instanceId = Guid.NewGuid().ToString("N");
    /// <summary>
    /// Handle for the active trap; focusTrapDialogId records which dialog it covers, so
    /// OnAfterRenderAsync can compare that Id with the current topmost dialog.
    /// </summary>
    private IAsyncDisposable? focusTrap;
    private string? focusTrapDialogId;
    /// <summary>
    /// Loaded lazily with ??=; it is shared by the body-end moves and the scroll lock, and disposed
    /// in cleanup.
    /// </summary>
    private IJSObjectReference? portalModule;
    /// <summary>
    /// Object returned by lockBodyScroll; calling its apply method during cleanup undoes the lock.
    /// </summary>
    private IJSObjectReference? scrollLockCleanup;
    private IJSObjectReference? escapeModule;
    private DotNetObjectReference<BbDialogProvider>? dotNetRef;
    /// <summary>
    /// True from the first render with dialogs until CleanupJsAsync; selects which branch of
    /// OnAfterRenderAsync runs.
    /// </summary>
    private bool isInitialized;
    /// <summary>
    /// Set once by DisposeAsync; checked after the setup awaits and when the Escape callback
    /// arrives.
    /// </summary>
    private bool disposed;

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Dialogs render in list order, and the last one is treated as topmost by the focus and
        // Escape logic.
        foreach (var dialog in DialogService.Dialogs)
        {
            var titleId = $"bb-dialog-{dialog.Id}-title";
            var descId = $"bb-dialog-{dialog.Id}-desc";

            builder.OpenElement(0, "div");
            // Keying by Id keeps each wrapper element bound to the same dialog when an earlier
            // dialog in the list closes.
            builder.SetKey(dialog.Id);
            // The outer wrapper is captured rather than the container, so the backdrop and the
            // container move to the body end together.
            builder.AddElementReferenceCapture(4, newDialogs.Add);

            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "animate-in fade-in-0 fixed inset-0 z-50 bg-black/80");
            // Backdrop clicks go through the same close rules as Escape.
            builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => TryBackdropClose(dialog)));
            builder.CloseElement();

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", GetDialogContainerClass(dialog));
            // Alert and confirm dialogs get "alertdialog"; prompt and component dialogs get
            // "dialog".
            builder.AddAttribute(7, "role", dialog is AlertDialogData or ConfirmDialogData ? "alertdialog" : "dialog");
            builder.AddAttribute(8, "aria-modal", "true");
            builder.AddAttribute(9, "aria-labelledby", titleId);
            // A null value makes Blazor omit the attribute, so aria-describedby only appears when
            // a description exists.
            builder.AddAttribute(10, "aria-describedby", dialog.Description != null ? descId : null);
            // Overwritten on each capture, so the map holds the latest reference for that Id.
            builder.AddElementReferenceCapture(11, value => contentRefs[dialog.Id] = value);

            // A DialogData type not listed here renders an empty container.
            switch (dialog)
            {
                case ConfirmDialogData confirmData:
                    builder.OpenComponent<ConfirmDialog>(12);
                    builder.AddComponentParameter(13, "Dialog", confirmData);
                    builder.AddComponentParameter(14, "TitleId", titleId);
                    builder.AddComponentParameter(15, "DescriptionId", descId);
                    builder.CloseComponent();
                    break;
                case AlertDialogData alertData:
                    builder.OpenComponent<AlertDialog>(16);
                    builder.AddComponentParameter(17, "Dialog", alertData);
                    builder.AddComponentParameter(18, "TitleId", titleId);
                    builder.AddComponentParameter(19, "DescriptionId", descId);
                    builder.CloseComponent();
                    break;
                case PromptDialogData promptData:
                    builder.OpenComponent<PromptDialog>(20);
                    builder.AddComponentParameter(21, "Dialog", promptData);
                    builder.AddComponentParameter(22, "TitleId", titleId);
                    builder.AddComponentParameter(23, "DescriptionId", descId);
                    builder.CloseComponent();
                    break;
                case ComponentDialogData componentData:
                    builder.OpenComponent<ComponentDialog>(24);
                    builder.AddComponentParameter(25, "Dialog", componentData);
                    builder.AddComponentParameter(26, "TitleId", titleId);
                    builder.AddComponentParameter(27, "DescriptionId", descId);
                    builder.CloseComponent();
                    break;
            }

            builder.CloseElement();
            builder.CloseElement();
        }
    }

    /// <inheritdoc />
    protected override void OnInitialized()
    {
        DialogService.OnChange += HandleChange;
    }

    /// <inheritdoc />
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Runs on every render; when nothing new was captured the batch is empty and no script
        // call is made.
        await MoveNewDialogsToBodyEndAsync();

        // First render with dialogs since the last teardown; focus is trapped before scroll
        // locking and Escape setup.
        if (DialogService.Dialogs.Count > 0 && !isInitialized)
        {
            isInitialized = true;
            await TrapFocusOnTopmostAsync();

            try
            {
                // May already be loaded by MoveNewDialogsToBodyEndAsync during this same render.
                portalModule ??= await JSRuntime.InvokeAsync<IJSObjectReference>(
                    "import", "./_content/TorbeMex.Primitives/js/primitives/portal.js");
                // If this fails, scrollLockCleanup stays null and cleanup skips the unlock.
                scrollLockCleanup = await portalModule.InvokeAsync<IJSObjectReference>("lockBodyScroll");
            }
            catch (Exception ex) when (ex is JSDisconnectedException or TaskCanceledException or ObjectDisposedException or InvalidOperationException)
            {
                // Best effort
            }

            try
            {
                escapeModule = await JSRuntime.InvokeAsync<IJSObjectReference>(
                    "import", "./_content/TorbeMex.Primitives/js/primitives/escape-keydown.js");
                dotNetRef = DotNetObjectReference.Create(this);
                // The reference lets the script call JsOnEscapeKey on this instance.
                await escapeModule.InvokeVoidAsync("initialize", dotNetRef, instanceId);
            }
            catch (Exception ex) when (ex is JSDisconnectedException or TaskCanceledException or ObjectDisposedException or InvalidOperationException)
            {
                // Best effort -- Escape key is an enhancement
            }

            // Disposed during the awaits above: its cleanup has already run, so this setup's
            // pieces are released here.
            if (disposed)
            {
                await CleanupJsAsync();
            }

            // Returning here keeps the retarget and teardown branches from also running on this
            // render.
            return;
        }

        if (DialogService.Dialogs.Count > 0 && isInitialized)
        {
            var topmost = DialogService.Dialogs[DialogService.Dialogs.Count - 1];
            // For example, opening dialog B over A makes B the topmost, so the trap moves to B;
            // closing B moves it back to A.
            if (focusTrapDialogId != topmost.Id)
            {
                await TrapFocusOnTopmostAsync();
            }
            return;
        }

        if (DialogService.Dialogs.Count == 0 && isInitialized)
        {
            // The last dialog closed, so all script state is released and the next opening runs
            // first-time setup again.
            await CleanupJsAsync();
        }
    }

    /// <summary>
    /// Moves each newly opened dialog to the end of the body, as the portal does with declarative
    /// dialogs, so the newest dialog of either kind is drawn on top and takes the mouse. It is moved
    /// before the focus trap focuses it, since moving a focused element loses the focus.
    /// </summary>
    private async Task MoveNewDialogsToBodyEndAsync()
    {
        // The list is copied and cleared before any await, so references captured by a render that
        // runs meanwhile go to the next batch and do not change the one being iterated.
        var moving = newDialogs.ToArray();
        newDialogs.Clear();
        try
        {
            foreach (var dialog in moving)
            {
                portalModule ??= await JSRuntime.InvokeAsync<IJSObjectReference>(
                    "import", "./_content/TorbeMex.Primitives/js/primitives/portal.js");
                await portalModule.InvokeVoidAsync("portal", dialog, null);
            }
        }
        catch (Exception ex) when (ex is JSDisconnectedException or TaskCanceledException or ObjectDisposedException or InvalidOperationException)
        {
            // Best effort
        }
    }

    private async Task TrapFocusOnTopmostAsync()
    {
        // The old trap is released before a new one is made, so at most one trap is active.
        if (focusTrap != null)
        {
            try
            {
                await focusTrap.DisposeAsync();
            }
            catch (Exception ex) when (ex is JSDisconnectedException or TaskCanceledException or ObjectDisposedException)
            {
                // Best effort
            }

            focusTrap = null;
            focusTrapDialogId = null;
        }

        // Callers reach this only while at least one dialog exists.
        var topmostDialog = DialogService.Dialogs[DialogService.Dialogs.Count - 1];
        // If no reference has been captured yet, no trap is made and focusTrapDialogId stays null,
        // so the Id comparison fails and the next render with dialogs retries.
        if (contentRefs.TryGetValue(topmostDialog.Id, out var contentRef))
        {
            try
            {
                focusTrap = await FocusManager.TrapFocus(contentRef);
                focusTrapDialogId = topmostDialog.Id;
            }
            catch (Exception ex) when (ex is JSDisconnectedException or TaskCanceledException or ObjectDisposedException or InvalidOperationException)
            {
                // Best effort
            }
        }
    }

    /// <summary>
    /// Called from JavaScript when the Escape key is pressed.
    /// </summary>
    [JSInvokable]
    public void JsOnEscapeKey()
    {
        // The script can call in after disposal or after the last dialog has closed; both cases
        // are ignored.
        if (disposed || DialogService.Dialogs.Count == 0)
        {
            return;
        }

        var topmost = DialogService.Dialogs[DialogService.Dialogs.Count - 1];
        // The call arrives from JavaScript, so the close is dispatched onto the renderer's context
        // through InvokeAsync.
        _ = InvokeAsync(() => TryBackdropClose(topmost));
    }

    private void HandleChange()
    {
        // OnChange may be raised outside the renderer's context; InvokeAsync dispatches the
        // re-render, and the task is discarded.
        _ = InvokeAsync(StateHasChanged);
    }

    private void TryBackdropClose(DialogData dialog)
    {
        // AlertDialog should not be dismissed by backdrop click
        if (dialog is AlertDialogData)
        {
            return;
        }

        // Component dialogs respect PreventClose
        if (dialog is ComponentDialogData { Options.PreventClose: true })
        {
            return;
        }

        // Dialogs that pass both checks are resolved as cancelled, which is what removes them from
        // the service.
        DialogService.Resolve(dialog.Id, DialogResult.Cancel());
    }

    private static string GetDialogContainerClass(DialogData dialog)
    {
        // Size-based max-width for ComponentDialog, default for others
        var sizeClass = dialog is ComponentDialogData componentDialog
            ? componentDialog.Options.Size switch
            {
                DialogSize.Small => "max-w-sm",
                DialogSize.Large => "max-w-2xl",
                DialogSize.ExtraLarge => "max-w-4xl",
                DialogSize.Full => "max-w-[95vw]",
                _ => "max-w-lg",
            }
            : "max-w-lg";

        return $"{DialogContainerBaseClass} {sizeClass}";
    }

    /// <summary>
    /// Each piece is released on its own, so one failed call does not stop the rest. Resetting
    /// isInitialized lets the next opening run setup again.
    /// </summary>
    private async Task CleanupJsAsync()
    {
        if (focusTrap != null)
        {
            try
            {
                await focusTrap.DisposeAsync();
            }
            catch (Exception ex) when (ex is JSDisconnectedException or TaskCanceledException or ObjectDisposedException)
            {
                // Best effort
            }

            focusTrap = null;
            focusTrapDialogId = null;
        }

        if (scrollLockCleanup != null)
        {
            try
            {
                // Calling apply restores body scrolling before the object reference is released.
                await scrollLockCleanup.InvokeVoidAsync("apply");
                await scrollLockCleanup.DisposeAsync();
            }
            catch (Exception ex) when (ex is JSDisconnectedException or TaskCanceledException or ObjectDisposedException)
            {
                // Best effort
            }

            scrollLockCleanup = null;
        }

        if (escapeModule != null)
        {
            try
            {
                await escapeModule.InvokeVoidAsync("dispose", instanceId);
                await escapeModule.DisposeAsync();
            }
            catch (Exception ex) when (ex is JSDisconnectedException or TaskCanceledException or ObjectDisposedException)
            {
                // Best effort
            }

            escapeModule = null;
        }

        if (portalModule != null)
        {
            try
            {
                await portalModule.DisposeAsync();
            }
            catch (Exception ex) when (ex is JSDisconnectedException or TaskCanceledException or ObjectDisposedException)
            {
                // Best effort
            }

            portalModule = null;
        }

        // The .NET reference is freed only after the Escape listener has been disposed.
        dotNetRef?.Dispose();
        dotNetRef = null;
        contentRefs.Clear();
        isInitialized = false;
    }

    /// <inheritdoc />
    public async ValueTask DisposeAsync()
    {
        if (disposed)
        {
            return;
        }

        disposed = true;
        // Unsubscribing comes first, so changes raised by CancelAll below do not reach
        // HandleChange on this disposed component.
        DialogService.OnChange -= HandleChange;
        await CleanupJsAsync();
        DialogService.CancelAll();
    }
}
