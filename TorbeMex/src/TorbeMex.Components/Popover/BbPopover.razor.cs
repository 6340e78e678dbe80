using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using TorbeMex.Primitives.Popover;

namespace TorbeMex.Components;

/// <summary>
/// Popover container component that manages open/close state and coordinates
/// with trigger and content components.
/// </summary>
public class BbPopover : ComponentBase
{
    /// <summary>
    /// Gets or sets the child content (trigger and popover content).
    /// </summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Gets or sets whether the popover is open (two-way binding).
    /// </summary>
    [Parameter]
    public bool? Open { get; set; }

    /// <summary>
    /// Gets or sets a callback that is invoked when the open state changes.
    /// </summary>
    [Parameter]
    public EventCallback<bool> OpenChanged { get; set; }

    /// <summary>
    /// Gets or sets whether the popover is open by default (uncontrolled mode).
    /// </summary>
    [Parameter]
    public bool DefaultOpen { get; set; }

    /// <summary>
    /// Gets or sets a callback that is invoked when the open state changes.
    /// </summary>
    [Parameter]
    public EventCallback<bool> OnOpenChange { get; set; }

    /// <summary>
    /// Gets or sets whether focus should be restored to the trigger when closed.
    /// </summary>
    [Parameter]
    public bool RestoreFocusOnClose { get; set; }

    /// <summary>
    /// Gets or sets whether the popover is modal (traps focus within).
    /// Defaults to true for accessibility.
    /// </summary>
    [Parameter]
    public bool Modal { get; set; } = true;

    /// <summary>
    /// Gets or sets additional HTML attributes.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Renders the underlying popover primitive with the configured state and content.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // This wrapper adds no state of its own; every setting passes straight to the primitive,
        // which owns the open state.
        builder.OpenComponent<TorbeMex.Primitives.Popover.BbPopover>(0);
        // Open is nullable so that null can mean uncontrolled, where the primitive uses
        // DefaultOpen instead.
        builder.AddComponentParameter(1, "Open", Open);
        builder.AddComponentParameter(2, "OpenChanged", OpenChanged);
        builder.AddComponentParameter(3, "DefaultOpen", DefaultOpen);
        // OnOpenChange is passed separately from OpenChanged; both are forwarded as given, so
        // two-way binding and a plain change handler can be used side by side.
        builder.AddComponentParameter(4, "OnOpenChange", OnOpenChange);
        builder.AddComponentParameter(5, "RestoreFocusOnClose", RestoreFocusOnClose);
        builder.AddComponentParameter(6, "Modal", Modal);
        // Unmatched attributes go to the primitive as well, so any name the primitive also
        // declares as a parameter is handled there.
        builder.AddMultipleAttributes(7, AdditionalAttributes);
        // The child fragment is wrapped rather than passed directly; this still renders the same
        // trigger and content inside the primitive.
        builder.AddComponentParameter(8, "ChildContent", (RenderFragment)(content => content.AddContent(9, ChildContent)));
        builder.CloseComponent();
    }
}
