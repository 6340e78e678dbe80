/*
 * Renders one notification as a div with role "alert": an optional variant icon, a title and
 * description column, an optional action button, an optional close button and an optional
 * countdown bar, all styled from Data's variant and size. Clicking the action runs Data.OnAction
 * and then raises OnDismiss, while clicking close only raises OnDismiss, so removing the toast is
 * up to whoever handles that callback. Hovering sets a local paused flag that freezes the
 * countdown animation and raises OnPause. Leaving clears the flag and raises OnResume, so the
 * parent can pause and resume its own timer at the same moments.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using TorbeMex.Icons.Lucide.Components;

namespace TorbeMex.Components;

/// <summary>
/// Individual toast component for displaying notification messages.
/// </summary>
public class BbToast : ComponentBase
{
    /// <summary>
    /// Set on mouse enter and cleared on mouse leave; it is read only when building the countdown
    /// bar's animation-play-state.
    /// </summary>
    private bool isPaused = false;

    /// <summary>
    /// Gets or sets the toast data.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public ToastData Data { get; set; } = default!;

    /// <summary>
    /// Gets or sets the event callback invoked when toast is dismissed.
    /// </summary>
    [Parameter]
    public EventCallback OnDismiss { get; set; }

    /// <summary>
    /// Gets or sets the event callback invoked when auto-dismiss is paused.
    /// </summary>
    [Parameter]
    public EventCallback OnPause { get; set; }

    /// <summary>
    /// Gets or sets the event callback invoked when auto-dismiss is resumed.
    /// </summary>
    [Parameter]
    public EventCallback OnResume { get; set; }

    /// <summary>
    /// Gets or sets whether to show the auto-dismiss countdown progress bar.
    /// </summary>
    [Parameter]
    public bool ShowCountdown { get; set; } = false;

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

    /// <summary>
    /// Sequence numbers are fixed per source position so Blazor's diff can match elements across
    /// renders; a new element needs its own unused constant rather than a computed value. Numbers
    /// inside a skipped conditional block are simply absent from that render.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", CssClass);
        builder.AddAttribute(2, "role", "alert");
        builder.AddAttribute(3, "data-state", "open");
        // The handlers are created against this component, so it re-renders after each one
        // finishes and the countdown's play state follows isPaused.
        builder.AddAttribute(4, "onmouseenter", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, HandleMouseEnter));
        builder.AddAttribute(5, "onmouseleave", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, HandleMouseLeave));
        // Splatted after the fixed attributes, so a caller-supplied attribute with the same name,
        // such as class or role, takes precedence over the one set above.
        builder.AddMultipleAttributes(6, AdditionalAttributes);
        // The Default variant never shows an icon, even when Data.ShowIcon is true.
        if (ShouldShowIcon)
        {
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "shrink-0");
            builder.OpenComponent<LucideIcon>(9);
            builder.AddComponentParameter(10, "Name", IconName);
            builder.AddComponentParameter(11, "Class", IconCssClass);
            builder.CloseComponent();
            builder.CloseElement();
        }
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", ContentCssClass);
        // Title and description are each skipped when null or empty; if both are, the content
        // column renders empty.
        if (!string.IsNullOrEmpty(Data.Title))
        {
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", TitleCssClass);
            builder.AddContent(16, Data.Title);
            builder.CloseElement();
        }
        if (!string.IsNullOrEmpty(Data.Description))
        {
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", DescriptionCssClass);
            builder.AddContent(19, Data.Description);
            builder.CloseElement();
        }
        builder.CloseElement();
        // The action button needs both text and a handler; text without OnAction renders no
        // button.
        if (!string.IsNullOrEmpty(Data.ActionText) && Data.OnAction != null)
        {
            builder.OpenElement(20, "button");
            builder.AddAttribute(21, "type", "button");
            builder.AddAttribute(22, "class", ActionCssClass);
            builder.AddAttribute(23, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, HandleAction));
            builder.AddContent(24, Data.ActionText);
            builder.CloseElement();
        }
        // The close button is absolutely placed in a corner and stays transparent until the toast
        // root (the "group" element) is hovered or the button gets focus.
        if (Data.ShowClose)
        {
            builder.OpenElement(25, "button");
            builder.AddAttribute(26, "type", "button");
            builder.AddAttribute(27, "class", CloseCssClass);
            builder.AddAttribute(28, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, HandleClose));
            builder.OpenComponent<LucideIcon>(29);
            builder.AddComponentParameter(30, "Name", "x");
            builder.AddComponentParameter(31, "Class", "h-4 w-4");
            builder.CloseComponent();
            builder.AddMarkupContent(32, "\n            ");
            // Gives screen readers a label, since the button's visible content is only an icon.
            builder.AddMarkupContent(33, "<span class=\"sr-only\">Close</span>");
            builder.CloseElement();
        }
        // The bar shows only when the parent enables it and the toast has a positive Duration, so
        // a Duration of 0 never shows a bar.
        if (ShouldShowCountdown)
        {
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "absolute bottom-0 left-0 right-0 h-0.5 bg-current/20");
            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "h-full bg-current/40");
            // For Duration 5000 with no hover, the style becomes "animation: bb-alert-countdown
            // 5000ms linear forwards; animation-play-state: running;". While the pointer is over
            // the toast it reads "paused" instead, which holds the bar where it stopped.
            builder.AddAttribute(38, "style", "animation: bb-alert-countdown " + Data.Duration.ToString() + "ms linear forwards; animation-play-state: " + (isPaused ? "paused" : "running") + ";");
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    private async Task HandleClose()
    {
        await OnDismiss.InvokeAsync();
    }

    /// <summary>
    /// Runs the caller's action synchronously first and then asks the parent to dismiss, so
    /// triggering the action also closes the toast.
    /// </summary>
    private async Task HandleAction()
    {
        Data.OnAction?.Invoke();
        await OnDismiss.InvokeAsync();
    }

    /// <summary>
    /// The flag is set before notifying the parent, so the re-render after this handler shows the
    /// paused bar even when no OnPause delegate is bound.
    /// </summary>
    private async Task HandleMouseEnter()
    {
        isPaused = true;
        if (OnPause.HasDelegate)
        {
            await OnPause.InvokeAsync();
        }
    }

    private async Task HandleMouseLeave()
    {
        isPaused = false;
        if (OnResume.HasDelegate)
        {
            await OnResume.InvokeAsync();
        }
    }

    private bool ShouldShowIcon => Data.ShowIcon && Data.Variant != ToastVariant.Default;

    /// <summary>
    /// Default and any unlisted variant map to an empty name; ShouldShowIcon already keeps Default
    /// from rendering an icon.
    /// </summary>
    private string IconName => Data.Variant switch
    {
        ToastVariant.Success => "circle-check",
        ToastVariant.Info => "info",
        ToastVariant.Warning => "triangle-alert",
        ToastVariant.Destructive => "circle-x",
        _ => ""
    };

    private bool IsCompact => Data.Size == ToastSize.Compact;

    private bool ShouldShowCountdown => ShowCountdown && Data.Duration > 0;

    /// <summary>
    /// Combines layout, open and close animation, padding and variant classes through
    /// ClassNames.cn, with the caller's Class passed last.
    /// </summary>
    private string CssClass
    {
        get
        {
            var baseClasses = "group pointer-events-auto relative flex w-full items-center justify-between space-x-4 overflow-hidden rounded-md border shadow-lg transition-all";
            var animationClasses = "data-[state=open]:animate-in data-[state=closed]:animate-out data-[state=closed]:fade-out-80";
            var slideClasses = "data-[state=closed]:slide-out-to-right-full data-[state=open]:slide-in-from-top-full";
            var slideMobileClasses = "data-[state=open]:sm:slide-in-from-bottom-full";

            // Size-dependent padding
            var paddingClasses = IsCompact
                ? (Data.ShowClose ? "p-3 pr-6" : "p-3")
                : (Data.ShowClose ? "p-6 pr-8" : "p-6");

            // The padding above adds extra right padding only when the close button shows. For
            // example, a compact toast with a close button gets "p-3 pr-6", which keeps text clear
            // of the absolutely placed button. The Destructive entry also carries "group",
            // matching the root's hover group.
            var variantClasses = Data.Variant switch
            {
                ToastVariant.Default => "border bg-background text-foreground",
                ToastVariant.Success => "border-alert-success/30 bg-alert-success-bg text-alert-success-foreground",
                ToastVariant.Info => "border-alert-info/30 bg-alert-info-bg text-alert-info-foreground",
                ToastVariant.Warning => "border-alert-warning/30 bg-alert-warning-bg text-alert-warning-foreground",
                ToastVariant.Destructive => "destructive group border-destructive bg-destructive text-destructive-foreground",
                _ => "border bg-background text-foreground"
            };

            return ClassNames.cn(
                baseClasses,
                animationClasses,
                slideClasses,
                slideMobileClasses,
                paddingClasses,
                variantClasses,
                Class
            );
        }
    }

    private string IconCssClass
    {
        get
        {
            var sizeClass = IsCompact ? "h-4 w-4" : "h-5 w-5";
            // Default and unknown variants add no color class, so the icon inherits the toast's
            // text color.
            var variantIconClass = Data.Variant switch
            {
                ToastVariant.Success => "text-alert-success",
                ToastVariant.Info => "text-alert-info",
                ToastVariant.Warning => "text-alert-warning",
                ToastVariant.Destructive => "text-destructive-foreground",
                _ => ""
            };

            return ClassNames.cn(sizeClass, variantIconClass);
        }
    }

    private string ContentCssClass
    {
        get
        {
            // Size-dependent gap
            var gapClass = IsCompact ? "gap-0.5" : "gap-1";
            return ClassNames.cn("grid flex-1", gapClass);
        }
    }

    private string TitleCssClass
    {
        get
        {
            // Size-dependent font size
            return IsCompact ? "text-xs font-semibold" : "text-sm font-semibold";
        }
    }

    private string DescriptionCssClass
    {
        get
        {
            // Size-dependent font size
            var sizeClass = IsCompact ? "text-xs" : "text-sm";
            return ClassNames.cn(sizeClass, "opacity-90");
        }
    }

    private string ActionCssClass
    {
        get
        {
            var baseClasses = "inline-flex shrink-0 items-center justify-center rounded-md border bg-transparent font-medium ring-offset-background transition-colors hover:bg-secondary focus:outline-none focus:ring-2 focus:ring-ring focus:ring-offset-2 disabled:pointer-events-none disabled:opacity-50";
            // Compact toasts get a shorter, tighter action button (h-7, text-xs) that matches
            // their smaller text.
            var sizeClasses = IsCompact ? "h-7 px-2 text-xs" : "h-8 px-3 text-sm";

            return ClassNames.cn(
                baseClasses,
                sizeClasses
            );
        }
    }

    private string CloseCssClass
    {
        get
        {
            var baseClasses = "absolute rounded-md p-1 opacity-0 transition-opacity";
            var hoverClasses = "hover:text-foreground focus:opacity-100 focus:outline-none focus:ring-2 group-hover:opacity-100";
            // Size-dependent position
            var positionClasses = IsCompact ? "right-1 top-1" : "right-2 top-2";

            // Destructive toasts use red-tinted close colors. Every other variant uses a muted
            // foreground that turns full strength on hover.
            var variantColorClasses = Data.Variant == ToastVariant.Destructive
                ? "text-red-300 hover:text-red-50 focus:ring-red-400 focus:ring-offset-red-600"
                : "text-foreground/50 hover:text-foreground focus:ring-ring";

            return ClassNames.cn(
                baseClasses,
                hoverClasses,
                positionClasses,
                variantColorClasses
            );
        }
    }
}
