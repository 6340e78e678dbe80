using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using DialogPrimitives = TorbeMex.Primitives.Dialog;

namespace TorbeMex.Components;

/// <summary>
/// Dialog trigger component that opens the dialog content.
/// </summary>
public class BbDialogTrigger : ComponentBase
{
    /// <summary>
    /// Gets or sets the content to render.
    /// </summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Gets or sets additional HTML attributes.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Gets or sets whether to render as a child element instead of a button.
    /// When true, expects a single ChildContent element that will receive the trigger attributes.
    /// </summary>
    [Parameter]
    public bool AsChild { get; set; } = true;

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DialogPrimitives.BbDialogTrigger>(0);
        // AsChild defaults to true here, so the child element itself is expected to receive the
        // trigger attributes; pass false to get a button instead.
        builder.AddComponentParameter(1, "AsChild", AsChild);
        // Only focus-ring classes are applied, leaving the look of the trigger to its child.
        builder.AddComponentParameter(2, "class", "focus-visible:outline-none focus-visible:ring-2 focus-visible:ring-ring focus-visible:ring-offset-2");
        builder.AddMultipleAttributes(3, AdditionalAttributes);
        builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(content => content.AddContent(5, ChildContent)));
        builder.CloseComponent();
    }
}
