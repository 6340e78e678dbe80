using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace TorbeMex.Primitives.Dialog;

/// <summary>
/// Opens the dialog when clicked. Renders a button, or with <see cref="AsChild"/> a layout-free
/// span that catches the click of the element given as child content.
/// </summary>
public class BbDialogTrigger : ComponentBase
{
    [CascadingParameter]
    private BbDialog Dialog { get; set; } = default!;

    /// <summary>
    /// Gets or sets the trigger's content.
    /// </summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Gets or sets whether the child content is the trigger element instead of a button.
    /// </summary>
    [Parameter]
    public bool AsChild { get; set; }

    /// <summary>
    /// Gets or sets additional HTML attributes splatted onto the rendered element.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        AsChildElement.Open(builder, AsChild);
        builder.AddAttribute(3, "aria-haspopup", "dialog");
        builder.AddAttribute(4, "aria-expanded", Dialog.IsOpen ? "true" : "false");
        builder.AddAttribute(5, "aria-controls", Dialog.ContentId);
        builder.AddAttribute(6, "data-state", Dialog.IsOpen ? "open" : "closed");
        builder.AddMultipleAttributes(7, AdditionalAttributes);
        builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Dialog.SetOpen(true)));
        builder.AddContent(9, ChildContent);
        builder.CloseElement();
    }
}
