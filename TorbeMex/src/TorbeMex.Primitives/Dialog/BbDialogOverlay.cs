using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace TorbeMex.Primitives.Dialog;

/// <summary>
/// The backdrop of a modal dialog, rendered while it is open; a click on it closes the dialog
/// unless <see cref="CloseOnClick"/> is false.
/// </summary>
public class BbDialogOverlay : ComponentBase
{
    [CascadingParameter]
    private BbDialog Dialog { get; set; } = default!;

    /// <summary>
    /// Gets or sets whether a click on the overlay closes the dialog. Defaults to true.
    /// </summary>
    [Parameter]
    public bool CloseOnClick { get; set; } = true;

    /// <summary>
    /// Gets or sets additional HTML attributes splatted onto the overlay.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!Dialog.IsOpen || !Dialog.Modal)
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "data-state", "open");
        builder.AddMultipleAttributes(2, AdditionalAttributes);
        if (CloseOnClick)
        {
            builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Dialog.SetOpen(false)));
        }
        builder.CloseElement();
    }
}
