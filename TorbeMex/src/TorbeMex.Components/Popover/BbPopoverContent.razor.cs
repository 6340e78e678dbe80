using Microsoft.AspNetCore.Components.Web;
using TorbeMex.Primitives;
using TorbeMex.Primitives.Popover;

namespace TorbeMex.Components;

/// <summary>
/// Popover content component that renders floating content positioned relative to a trigger.
/// </summary>
public class BbPopoverContent : Microsoft.AspNetCore.Components.ComponentBase
{
    /// <summary>
    /// Gets or sets whether to force render the content (ignoring open state).
    /// </summary>
    [Microsoft.AspNetCore.Components.Parameter]
    public bool ForceMount { get; set; }

    /// <summary>
    /// Gets or sets whether to close the popover when Escape is pressed.
    /// </summary>
    [Microsoft.AspNetCore.Components.Parameter]
    public bool CloseOnEscape { get; set; } = true;

    /// <summary>
    /// Gets or sets whether to close the popover when clicking outside.
    /// </summary>
    [Microsoft.AspNetCore.Components.Parameter]
    public bool CloseOnClickOutside { get; set; } = true;

    /// <summary>
    /// Gets or sets the child content to render inside the popover content.
    /// </summary>
    [Microsoft.AspNetCore.Components.Parameter]
    public Microsoft.AspNetCore.Components.RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Gets or sets the side of the trigger to position the content (default: Bottom).
    /// </summary>
    [Microsoft.AspNetCore.Components.Parameter]
    public PopoverSide Side { get; set; } = PopoverSide.Bottom;

    /// <summary>
    /// Gets or sets the alignment relative to the trigger (default: Center).
    /// </summary>
    [Microsoft.AspNetCore.Components.Parameter]
    public PopoverAlign Align { get; set; } = PopoverAlign.Center;

    /// <summary>
    /// Gets or sets the gap/offset from the trigger in pixels.
    /// </summary>
    [Microsoft.AspNetCore.Components.Parameter]
    public int Offset { get; set; } = 4;

    /// <summary>
    /// Gets or sets whether the popover should match the trigger width.
    /// </summary>
    [Microsoft.AspNetCore.Components.Parameter]
    public bool MatchTriggerWidth { get; set; }

    /// <summary>
    /// Gets or sets the positioning strategy (Absolute or Fixed).
    /// </summary>
    [Microsoft.AspNetCore.Components.Parameter]
    public PositioningStrategy Strategy { get; set; } = PositioningStrategy.Fixed;

    /// <summary>
    /// Gets or sets the z-index for the popover content.
    /// </summary>
    [Microsoft.AspNetCore.Components.Parameter]
    public int ZIndex { get; set; } = 9999;

    /// <summary>
    /// Gets or sets a callback that is invoked when the Escape key is pressed.
    /// </summary>
    [Microsoft.AspNetCore.Components.Parameter]
    public Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.KeyboardEventArgs> OnEscapeKeyDown { get; set; }

    /// <summary>
    /// Gets or sets a callback that is invoked when a click occurs outside the content.
    /// </summary>
    [Microsoft.AspNetCore.Components.Parameter]
    public Microsoft.AspNetCore.Components.EventCallback OnClickOutside { get; set; }

    /// <summary>
    /// Gets or sets the callback that's fired after popover content has been opened and rendered.
    /// </summary>
    [Microsoft.AspNetCore.Components.Parameter]
    public Microsoft.AspNetCore.Components.EventCallback OnContentReady { get; set; }

    /// <summary>
    /// Gets or sets additional CSS classes to apply.
    /// </summary>
    [Microsoft.AspNetCore.Components.Parameter]
    public string? Class { get; set; }

    /// <summary>
    /// Gets or sets additional HTML attributes to splat onto the content element.
    /// </summary>
    [Microsoft.AspNetCore.Components.Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// The width class must appear as a literal string so Tailwind's build-time scan finds "w-full"
    /// and "w-72"; building it from parts would drop the CSS.
    /// </summary>
    private string WidthClass => MatchTriggerWidth ? "w-full" : "w-72";

    /// <summary>
    /// ClassNames.cn is given the user Class last so that, as with TailwindMerge, conflicting user
    /// utilities win over these defaults, for example a user "w-96" replacing "w-72".
    /// </summary>
    private string CssClass => ClassNames.cn(
        // Base TorbeMex styles
        "z-50",
        // Width - inlined for Tailwind compatibility
        WidthClass,
        // Border and background
        "rounded-md",
        "border",
        "bg-popover",
        "p-4",
        "text-popover-foreground",
        "shadow-md",
        // Outline
        "outline-none",
        // Animations - enter
        "data-[state=open]:animate-in",
        "data-[state=closed]:animate-out",
        // Animations - fade
        "data-[state=closed]:fade-out-0",
        "data-[state=open]:fade-in-0",
        // Animations - zoom
        "data-[state=closed]:zoom-out-95",
        "data-[state=open]:zoom-in-95",
        // Slide animations based on side
        "data-[side=bottom]:slide-in-from-top-2",
        "data-[side=left]:slide-in-from-right-2",
        "data-[side=right]:slide-in-from-left-2",
        "data-[side=top]:slide-in-from-bottom-2",
        // User-provided classes
        Class
    );

    /// <summary>
    /// Renders the underlying popover content primitive with positioning and styling.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        builder.OpenComponent<TorbeMex.Primitives.Popover.BbPopoverContent>(0);
        builder.AddComponentParameter(1, "ForceMount", ForceMount);
        builder.AddComponentParameter(2, "CloseOnEscape", CloseOnEscape);
        builder.AddComponentParameter(3, "CloseOnClickOutside", CloseOnClickOutside);
        builder.AddComponentParameter(4, "Side", Side);
        builder.AddComponentParameter(5, "Align", Align);
        builder.AddComponentParameter(6, "Offset", Offset);
        builder.AddComponentParameter(7, "MatchTriggerWidth", MatchTriggerWidth);
        // Fixed is the default strategy; with Absolute, the position depends on the nearest
        // positioned ancestor.
        builder.AddComponentParameter(8, "Strategy", Strategy);
        // ZIndex is passed separately from the "z-50" class; which one takes effect depends on how
        // the primitive applies it.
        builder.AddComponentParameter(9, "ZIndex", ZIndex);
        builder.AddComponentParameter(10, "OnEscapeKeyDown", OnEscapeKeyDown);
        builder.AddComponentParameter(11, "OnClickOutside", OnClickOutside);
        builder.AddComponentParameter(12, "OnContentReady", OnContentReady);
        // The lowercase "class" key is passed as a component parameter rather than an HTML
        // attribute, so the primitive must accept or capture that name for the styles to reach the
        // element.
        builder.AddComponentParameter(13, "class", CssClass);
        // Extra attributes come after "class", so an AdditionalAttributes entry named "class" can
        // replace the computed classes.
        builder.AddMultipleAttributes(14, AdditionalAttributes);
        builder.AddComponentParameter(15, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(content => content.AddContent(16, ChildContent)));
        builder.CloseComponent();
    }
}
