using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace TorbeMex.Primitives.Dialog;

/// <summary>
/// Closes the dialog when clicked, after running <see cref="OnClick"/>. Renders a button, or with
/// <see cref="AsChild"/> a layout-free span that catches the click of its child element.
/// </summary>
public class BbDialogClose : ComponentBase
{
    [CascadingParameter]
    private BbDialog Dialog { get; set; } = default!;

    /// <summary>
    /// Gets or sets the content of the close control.
    /// </summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Gets or sets whether the child content is the closing element instead of a button.
    /// </summary>
    [Parameter]
    public bool AsChild { get; set; }

    /// <summary>
    /// Gets or sets the handler run on click, before the dialog closes.
    /// </summary>
    [Parameter]
    public EventCallback<MouseEventArgs> OnClick { get; set; }

    /// <summary>
    /// Gets or sets whether a click leaves the dialog open (only <see cref="OnClick"/> runs).
    /// </summary>
    [Parameter]
    public bool PreventClose { get; set; }

    /// <summary>
    /// Gets or sets additional HTML attributes splatted onto the rendered element.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        AsChildElement.Open(builder, AsChild);
        builder.AddMultipleAttributes(3, AdditionalAttributes);
        builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
        builder.AddContent(5, ChildContent);
        builder.CloseElement();
    }

    private async Task Close(MouseEventArgs args)
    {
        await OnClick.InvokeAsync(args);
        if (!PreventClose)
        {
            await Dialog.SetOpen(false);
        }
    }
}
