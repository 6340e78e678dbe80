/*
 * Renders a bordered wrapper holding a free-text input and a separate calendar toggle button, and
 * connects both to the popover's cascaded trigger context. The input only displays Text; the raw
 * typed string goes back to the parent through OnCommit, and parsing happens there. The toggle
 * asks the context to toggle, and Escape in the input asks it to close. The ARIA state on the
 * toggle mirrors the context's IsOpen, and the captured wrapper element is handed to the context
 * after rendering.
 */
using TorbeMex.Primitives.Utilities;
using TorbeMex.Icons.Lucide.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace TorbeMex.Components;

/// <summary>
/// Popover-trigger element for editable date pickers: renders a text input next to a
/// separate calendar toggle button. Sets the trigger element on the cascaded TriggerContext.
/// </summary>
public class BbDatePickerInput : ComponentBase
{
    /// <summary>
    /// Filled by the reference capture on the wrapper div, so it holds a usable element only after
    /// a render has completed; that is why it is registered in OnAfterRender and not earlier.
    /// </summary>
    private ElementReference _rootRef;
    /// <summary>
    /// Remembers which context instance last received the wrapper element, so a newly cascaded
    /// context gets it too without re-registering on every render.
    /// </summary>
    private TriggerContext? _previousTriggerContext;

    [CascadingParameter(Name = "TriggerContext")]
    private TriggerContext? TriggerContext { get; set; }

    [Inject]
    private IBbLocalizer Localizer { get; set; } = null!;

    /// <summary>
    /// Text shown in the input. {Default: null}
    /// </summary>
    [Parameter]
    public string? Text { get; set; }

    [Parameter]
    public string? Placeholder { get; set; }

    [Parameter]
    public bool Disabled { get; set; }

    [Parameter]
    public bool Required { get; set; }

    [Parameter]
    public bool IsInvalid { get; set; }

    [Parameter]
    public string? Class { get; set; }

    /// <summary>
    /// Fired with the input text when the input loses focus or Enter is pressed.
    /// </summary>
    [Parameter]
    public EventCallback<string> OnCommit { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", WrapperCssClass);
        builder.AddElementReferenceCapture(2, element => _rootRef = element);

        builder.OpenElement(3, "input");
        builder.AddAttribute(4, "type", "text");
        builder.AddAttribute(5, "class", "flex-1 min-w-0 bg-transparent px-3 py-2 outline-none placeholder:text-muted-foreground disabled:cursor-not-allowed");
        // Only the Text parameter drives the value; what the user types stays in the browser until
        // the change event commits it.
        builder.AddAttribute(6, "value", Text);
        builder.AddAttribute(7, "placeholder", Placeholder);
        // As a bool attribute, false omits disabled from the element entirely.
        builder.AddAttribute(8, "disabled", Disabled);
        builder.AddAttribute(9, "aria-required", Required ? "true" : null);
        builder.AddAttribute(10, "aria-invalid", IsInvalid ? "true" : null);
        builder.AddAttribute(11, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleChange));
        builder.AddAttribute(12, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
        builder.CloseElement();

        builder.OpenElement(13, "button");
        builder.AddAttribute(14, "type", "button");
        builder.AddAttribute(15, "class", ToggleCssClass);
        builder.AddAttribute(16, "aria-label", Localizer["DatePicker.OpenCalendar"]);
        // Without a trigger context these null values leave the attributes off, while
        // aria-expanded still renders "false".
        builder.AddAttribute(17, "aria-haspopup", TriggerContext?.AriaHasPopup);
        builder.AddAttribute(18, "aria-expanded", TriggerContext?.IsOpen == true ? "true" : "false");
        builder.AddAttribute(19, "aria-controls", TriggerContext?.AriaControls);
        builder.AddAttribute(20, "disabled", Disabled);
        // -1 takes the disabled toggle out of the tab order; 0 keeps it in normal document order.
        builder.AddAttribute(21, "tabindex", Disabled ? -1 : 0);
        builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleToggleClick));
        builder.OpenComponent<LucideIcon>(23);
        builder.AddComponentParameter(24, "Name", "calendar");
        builder.AddComponentParameter(25, "Class", "h-4 w-4");
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
    }

    // The toggle button provides the trailing padding.
    private string WrapperCssClass => ClassNames.cn(
        "flex h-10 w-[280px] items-center rounded-md border border-input bg-background text-base md:text-sm",
        "ring-offset-background focus-within:ring-2 focus-within:ring-ring focus-within:ring-offset-2",
        "transition-colors",
        IsInvalid ? "border-destructive" : null,
        Disabled ? "cursor-not-allowed opacity-50" : null,
        Class);

    private string ToggleCssClass => ClassNames.cn(
        // h-full fills the wrapper's height; pointer events are suppressed while the popover
        // is open when the trigger context asks for it.
        "inline-flex h-full items-center justify-center px-3 text-muted-foreground",
        "hover:text-foreground focus-visible:outline-none focus-visible:ring-2 focus-visible:ring-ring focus-visible:ring-offset-2",
        "disabled:pointer-events-none",
        TriggerContext is { IsOpen: true, SuppressPointerEventsWhenOpen: true } ? "pointer-events-none" : null);

    private async Task HandleChange(ChangeEventArgs args)
    {
        // Committed on change only, so typing in progress is not parsed.
        await OnCommit.InvokeAsync(args.Value?.ToString());
    }

    private Task HandleKeyDown(KeyboardEventArgs args)
    {
        // Escape only acts while the popover is open; in every other case the key is ignored.
        if (args.Key == "Escape" && TriggerContext?.IsOpen == true)
        {
            // Close without re-opening. The input stays focused.
            TriggerContext.Close?.Invoke();
        }

        return Task.CompletedTask;
    }

    private void HandleToggleClick()
    {
        TriggerContext?.Toggle?.Invoke();
    }

    protected override void OnAfterRender(bool firstRender)
    {
        if (TriggerContext?.SetTriggerElement is not null)
        {
            // Registers on the first render, or when the cascaded context has been replaced by a
            // different instance since the last registration.
            if (firstRender || !ReferenceEquals(TriggerContext, _previousTriggerContext))
            {
                TriggerContext.SetTriggerElement(_rootRef);
                _previousTriggerContext = TriggerContext;
            }
        }
    }
}
