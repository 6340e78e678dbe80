/*
 * Renders the primitive toggle and forwards the caller's pressed state, change callback, default,
 * disabled flag, content and extra attributes to it. The wrapper keeps no state of its own. The
 * class list is rebuilt on every render from the base, state, variant and size classes plus the
 * caller's Class.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace TorbeMex.Components;

/// <summary>
/// Styled wrapper that passes state and behaviour to the primitive toggle and only adds the class
/// list.
/// </summary>
public class BbToggle : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<global::TorbeMex.Primitives.Toggle.BbToggle>(0);
        // A null Pressed leaves the primitive uncontrolled, starting from DefaultPressed.
        builder.AddComponentParameter(1, "Pressed", Pressed);
        builder.AddComponentParameter(2, "PressedChanged", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, PressedChanged));
        builder.AddComponentParameter(3, "DefaultPressed", DefaultPressed);
        builder.AddComponentParameter(4, "Disabled", Disabled);
        // Only the computed list is sent here, so the caller's Class reaches the primitive solely
        // as part of CssClass.
        builder.AddComponentParameter(5, "class", CssClass);
        // Added after the fixed parameters, so unmatched caller attributes reach the primitive and
        // a duplicate replaces the value set above.
        builder.AddMultipleAttributes(6, AdditionalAttributes);
        // The primitive always gets a non-null ChildContent fragment. That fragment renders
        // nothing when the caller's ChildContent is null.
        builder.AddAttribute(7, "ChildContent", (RenderFragment)((RenderTreeBuilder childBuilder) =>
        {
            childBuilder.AddContent(8, ChildContent);
        }));
        builder.CloseComponent();
    }

    [Parameter]
    public bool? Pressed { get; set; }

    [Parameter]
    public EventCallback<bool> PressedChanged { get; set; }

    [Parameter]
    public bool DefaultPressed { get; set; }

    [Parameter]
    public bool Disabled { get; set; }

    [Parameter]
    public ToggleVariant Variant { get; set; } = ToggleVariant.Default;

    [Parameter]
    public ToggleSize Size { get; set; } = ToggleSize.Default;

    [Parameter]
    public string? Class { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Any value other than Outline gets the plain transparent background, the same as Default.
    /// </summary>
    private string VariantClasses => Variant switch
    {
        ToggleVariant.Default => "bg-transparent",
        ToggleVariant.Outline => "border border-input bg-transparent hover:bg-accent hover:text-accent-foreground",
        _ => "bg-transparent"
    };

    /// <summary>
    /// For example, Small gives h-9, Default gives h-10 and Large gives h-11. Any unlisted value
    /// falls back to the Default height and padding.
    /// </summary>
    private string SizeClasses => Size switch
    {
        ToggleSize.Small => "h-9 px-2.5",
        ToggleSize.Default => "h-10 px-3",
        ToggleSize.Large => "h-11 px-5",
        _ => "h-10 px-3"
    };

    private string CssClass
    {
        get
        {
            var baseClasses = "inline-flex items-center justify-center rounded-md text-sm font-medium ring-offset-background transition-colors";
            var hoverClasses = "hover:bg-muted hover:text-muted-foreground";
            var focusClasses = "focus-visible:outline-none focus-visible:ring-2 focus-visible:ring-ring focus-visible:ring-offset-2";
            var disabledClasses = "disabled:pointer-events-none disabled:opacity-50";
            // Pressed styling relies on the primitive writing data-state="on"; this wrapper never
            // sets it itself.
            var onStateClasses = "data-[state=on]:bg-accent data-[state=on]:text-accent-foreground";

            // The caller's Class is passed last, after the variant and size classes, so it ends
            // the merged list.
            return ClassNames.cn(
                baseClasses,
                hoverClasses,
                focusClasses,
                disabledClasses,
                onStateClasses,
                VariantClasses,
                SizeClasses,
                Class
            );
        }
    }
}
