/*
 * Shows the toasts held by the injected ToastService in a main container plus one container for
 * each distinct custom position, and runs an auto-dismiss timer for each toast with a positive
 * Duration. Each change event from the service starts timers for newly seen toasts, tears down
 * timers for toasts no longer in the service, and schedules a re-render. A timer counts down in
 * cancellable segments: a hover pause cancels the current delay and records the time left, and a
 * resume starts a new delay from that point. When a timer runs out, it asks the service to dismiss
 * the toast.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace TorbeMex.Components;

/// <summary>
/// Provides a toast container and renders active toasts.
/// </summary>
public class BbToastProvider : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Keyed by toast id. An entry exists only for a toast with a positive Duration, from the first
    /// change event that sees it until it leaves the service or the provider is disposed.
    /// </summary>
    private readonly Dictionary<string, ToastTimerState> timerStates = new();
    /// <summary>
    /// Checked by running timer loops so they stop after disposal instead of calling into the
    /// service.
    /// </summary>
    private bool disposed;

    /// <summary>
    /// Toast service injected into component.
    /// </summary>
    [Inject]
    private ToastService ToastService { get; set; } = default!;

    /// <summary>
    /// Gets or sets the position of the toast container.
    /// </summary>
    [Parameter]
    public ToastPosition Position { get; set; } = ToastPosition.BottomRight;

    /// <summary>
    /// Gets or sets the maximum number of toasts to display simultaneously.
    /// </summary>
    [Parameter]
    public int MaxToasts { get; set; } = 5;

    /// <summary>
    /// Gets or sets whether to show the auto-dismiss countdown progress bar for toasts with a duration.
    /// </summary>
    [Parameter]
    public bool ShowCountdown { get; set; } = false;

    /// <summary>
    /// Gets or sets whether to pause auto-dismiss timers when hovering over toasts.
    /// </summary>
    [Parameter]
    public bool PauseOnHover { get; set; } = true;

    /// <summary>
    /// Gets or sets additional CSS classes.
    /// </summary>
    [Parameter]
    public string? Class { get; set; }

    /// <summary>
    /// Gets or sets additional HTML attributes.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    protected override void OnInitialized()
    {
        // Timers and re-renders are driven only by this event, so toasts already in the service at
        // startup get timers on the next change.
        ToastService.OnChange += HandleToastsChanged;
    }

    private void HandleToastsChanged()
    {
        var activeIds = new HashSet<string>(ToastService.Toasts.Select(t => t.Id));

        // Start timers for new toasts with a duration
        foreach (var toast in ToastService.Toasts)
        {
            // The ContainsKey check keeps repeated change events from starting a second timer for
            // the same toast. A Duration of 0 or less means the toast stays until it is dismissed.
            if (!timerStates.ContainsKey(toast.Id) && toast.Duration > 0)
            {
                var state = new ToastTimerState { RemainingMs = toast.Duration };
                timerStates[toast.Id] = state;
                // Started without awaiting; the loop runs on its own until it returns. Because
                // this walks every toast in the service, toasts hidden by MaxToasts still count
                // down.
                _ = RunDismissTimerAsync(toast.Id, state);
            }
        }

        // Clean up timers for dismissed toasts
        var dismissedIds = timerStates.Keys.Where(id => !activeIds.Contains(id)).ToList();
        // dismissedIds is a copied list, so removing keys from timerStates here doesn't disturb
        // enumeration. Marking the state Dismissed, cancelling the delay and completing any resume
        // wait let a counting or paused loop return without dismissing again.
        foreach (var id in dismissedIds)
        {
            if (timerStates.TryGetValue(id, out var state))
            {
                state.Dismissed = true;
                state.Cts?.Cancel();
                state.ResumeSignal?.TrySetResult();
            }
            timerStates.Remove(id);
        }

        // Queues the re-render on the component's dispatcher, whichever thread raised the event.
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Runs the auto-dismiss countdown with pause/resume support.
    /// </summary>
    private async Task RunDismissTimerAsync(string id, ToastTimerState state)
    {
        // Example: with Duration 5000 and a hover after 1200 ms, the delay is cancelled,
        // RemainingMs becomes 3800 and the loop waits on ResumeSignal. On mouse leave the signal
        // completes and the next pass delays 3800 ms. A pass that ends with RemainingMs at 0 exits
        // the loop and dismisses the toast.
        while (state.RemainingMs > 0 && !state.Dismissed && !disposed)
        {
            // Each segment gets a new source because a cancelled one cannot be reset; the previous
            // source is disposed before it is replaced.
            state.Cts?.Dispose();
            state.Cts = new CancellationTokenSource();
            var segmentStart = DateTime.UtcNow;

            try
            {
                await Task.Delay(state.RemainingMs, state.Cts.Token);
                state.RemainingMs = 0;
            }
            catch (OperationCanceledException)
            {
                // Timer was cancelled (paused or dismissed)
                var elapsed = (int)(DateTime.UtcNow - segmentStart).TotalMilliseconds;
                // Clamped at 0. If a pause lands just as the delay elapses, the time left is zero,
                // so after the resume the loop ends and the toast is dismissed.
                state.RemainingMs = Math.Max(0, state.RemainingMs - elapsed);

                if (state.Dismissed || disposed)
                    return;

                // Wait for resume signal
                var signal = new TaskCompletionSource();
                // The signal is published only after the cancel so HandleResume can complete it;
                // the IsPaused check below covers a resume that arrived before this assignment.
                state.ResumeSignal = signal;

                if (!state.IsPaused)
                {
                    // Resume was called between cancel and assignment
                    state.ResumeSignal = null;
                    continue;
                }

                // HandleResume, HandleDismiss, a change event that drops the toast, or disposal
                // can complete this; the check below tells a resume apart from the others.
                await signal.Task;
                state.ResumeSignal = null;

                if (state.Dismissed || disposed)
                    return;
            }
        }

        // Dismissed is set before the hand-off so any later cleanup for this id sees the loop as
        // finished. The service call goes through InvokeAsync so it runs on the component's
        // dispatcher rather than wherever the delay resumed.
        if (!state.Dismissed && !disposed)
        {
            state.Dismissed = true;
            await InvokeAsync(() => ToastService.Dismiss(id));
        }
    }

    /// <summary>
    /// Marks the timer dismissed before removing the toast, so its loop returns instead of
    /// dismissing a second time.
    /// </summary>
    private void HandleDismiss(string id)
    {
        if (timerStates.TryGetValue(id, out var state))
        {
            state.Dismissed = true;
            state.Cts?.Cancel();
            state.ResumeSignal?.TrySetResult();
        }
        ToastService.Dismiss(id);
    }

    private void HandlePause(string id)
    {
        // With PauseOnHover false, hovering leaves the timer counting. Toasts without a timer
        // entry, such as those with a Duration of 0, are ignored.
        if (!PauseOnHover) return;

        if (timerStates.TryGetValue(id, out var state))
        {
            state.IsPaused = true;
            state.Cts?.Cancel();
        }
    }

    private void HandleResume(string id)
    {
        if (!PauseOnHover) return;

        if (timerStates.TryGetValue(id, out var state))
        {
            state.IsPaused = false;
            state.ResumeSignal?.TrySetResult();
        }
    }

    /// <summary>
    /// A position set on the service overrides the Position parameter for the main container only.
    /// </summary>
    private ToastPosition EffectivePosition => ToastService.Position ?? Position;

    private IEnumerable<ToastPosition> GetCustomPositions()
    {
        return ToastService.Toasts
            .Where(t => t.Position.HasValue)
            .Select(t => t.Position!.Value)
            .Distinct();
    }

    private IEnumerable<ToastData> GetToastsForPosition(ToastPosition? position)
    {
        // Toasts without their own position go to the main container; each distinct custom
        // position gets its own container below. Each container shows its newest MaxToasts.
        return ToastService.Toasts.Where(t => t.Position == position).TakeLast(MaxToasts);
    }

    private string GetContainerCssClass(ToastPosition position)
    {
        // Below the sm breakpoint flex-col-reverse shows the toasts in reverse list order; from sm
        // upward they run in list order.
        var baseClasses = "pointer-events-none fixed z-[100] flex max-h-screen w-full flex-col-reverse gap-2 p-4 sm:flex-col md:max-w-[420px]";

        var positionClasses = position switch
        {
            ToastPosition.TopRight => "top-0 right-0",
            ToastPosition.TopLeft => "top-0 left-0",
            ToastPosition.TopCenter => "top-0 left-1/2 -translate-x-1/2",
            ToastPosition.BottomRight => "bottom-0 right-0",
            ToastPosition.BottomLeft => "bottom-0 left-0",
            ToastPosition.BottomCenter => "bottom-0 left-1/2 -translate-x-1/2",
            _ => "bottom-0 right-0"
        };

        return ClassNames.cn(
            baseClasses,
            positionClasses,
            Class
        );
    }

    public ValueTask DisposeAsync()
    {
        disposed = true;
        ToastService.OnChange -= HandleToastsChanged;

        // Cancel all active timers
        foreach (var state in timerStates.Values)
        {
            state.Dismissed = true;
            state.Cts?.Cancel();
            state.Cts?.Dispose();
            state.ResumeSignal?.TrySetResult();
        }
        timerStates.Clear();

        GC.SuppressFinalize(this);
        return ValueTask.CompletedTask;
    }

    /// <summary>
    /// Shared between one timer loop and the pause, resume and dismiss handlers. ResumeSignal is
    /// non-null only while the loop is waiting out a pause.
    /// </summary>
    private sealed class ToastTimerState
    {
        public CancellationTokenSource? Cts { get; set; }
        public TaskCompletionSource? ResumeSignal { get; set; }
        public int RemainingMs { get; set; }
        public bool IsPaused { get; set; }
        public bool Dismissed { get; set; }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", GetContainerCssClass(EffectivePosition));
        builder.AddMultipleAttributes(2, AdditionalAttributes);
        // These are toasts with no Position of their own; each custom container below repeats the
        // same id-keyed BbToast setup.
        foreach (var toast in GetToastsForPosition(null))
        {
            builder.OpenComponent<global::TorbeMex.Components.BbToast>(3);
            builder.AddComponentParameter(4, "Data", toast);
            builder.AddComponentParameter(5, "Class", toast.Class);
            // A toast's own ShowCountdown, when set, overrides the provider's setting.
            builder.AddComponentParameter(6, "ShowCountdown", toast.ShowCountdown ?? ShowCountdown);
            builder.AddComponentParameter(7, "OnDismiss", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, () => HandleDismiss(toast.Id)));
            builder.AddComponentParameter(8, "OnPause", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, () => HandlePause(toast.Id)));
            builder.AddComponentParameter(9, "OnResume", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, () => HandleResume(toast.Id)));
            // Keying by id keeps each BbToast instance, including its hover state, attached to the
            // same toast when others are added or removed.
            builder.SetKey(toast.Id);
            builder.CloseComponent();
        }
        builder.CloseElement();
        // Class is applied to every container, but AdditionalAttributes only to the main one.
        foreach (var customPosition in GetCustomPositions())
        {
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", GetContainerCssClass(customPosition));
            foreach (var toast in GetToastsForPosition(customPosition))
            {
                builder.OpenComponent<global::TorbeMex.Components.BbToast>(12);
                builder.AddComponentParameter(13, "Data", toast);
                builder.AddComponentParameter(14, "Class", toast.Class);
                builder.AddComponentParameter(15, "ShowCountdown", toast.ShowCountdown ?? ShowCountdown);
                builder.AddComponentParameter(16, "OnDismiss", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, () => HandleDismiss(toast.Id)));
                builder.AddComponentParameter(17, "OnPause", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, () => HandlePause(toast.Id)));
                builder.AddComponentParameter(18, "OnResume", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, () => HandleResume(toast.Id)));
                builder.SetKey(toast.Id);
                builder.CloseComponent();
            }
            builder.CloseElement();
        }
    }
}
