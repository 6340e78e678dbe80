using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace TorbeMex.Primitives.Dialog;

/// <summary>
/// The dialog's title, under the id the content's aria-labelledby names.
/// </summary>
public class BbDialogTitle : ComponentBase
{
    [CascadingParameter]
    private BbDialog Dialog { get; set; } = default!;

    /// <summary>
    /// Gets or sets the title's content.
    /// </summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Gets or sets the element to render. Defaults to "h2".
    /// </summary>
    [Parameter]
    public string As { get; set; } = "h2";

    /// <summary>
    /// Gets or sets additional HTML attributes splatted onto the title element.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, As);
        builder.AddAttribute(1, "id", Dialog.TitleId);
        builder.AddMultipleAttributes(2, AdditionalAttributes);
        builder.AddContent(3, ChildContent);
        builder.CloseElement();
    }
}
