using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace TorbeMex.Primitives.Dialog;

/// <summary>
/// The dialog's description, under the id the content's aria-describedby names.
/// </summary>
public class BbDialogDescription : ComponentBase
{
    [CascadingParameter]
    private BbDialog Dialog { get; set; } = default!;

    /// <summary>
    /// Gets or sets the description's content.
    /// </summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Gets or sets additional HTML attributes splatted onto the paragraph.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "p");
        builder.AddAttribute(1, "id", Dialog.DescriptionId);
        builder.AddMultipleAttributes(2, AdditionalAttributes);
        builder.AddContent(3, ChildContent);
        builder.CloseElement();
    }
}
