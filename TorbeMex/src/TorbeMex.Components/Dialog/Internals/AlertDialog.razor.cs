/*
 * Renders a one-button alert: the shared DialogHeader with the dialog's title and description,
 * then a right-aligned button labelled with Options.ButtonText. Clicking it passes the dialog's Id
 * and an Ok result with a null value to the injected DialogService.
 */
using TorbeMex.Components.Components.Dialog.Internals.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace TorbeMex.Components.Components.Dialog.Internals;

public class AlertDialog : ComponentBase
{
    [Parameter]
    [EditorRequired]
    public AlertDialogData Dialog { get; set; } = default!;
    [Parameter]
    public string? TitleId { get; set; }
    [Parameter]
    public string? DescriptionId { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals so Blazor's renderer can match frames between
        // renders when it diffs them.
        builder.OpenComponent<DialogHeader>(0);
        builder.AddComponentParameter(1, "Title", this.Dialog.Title);
        builder.AddComponentParameter(2, "Description", this.Dialog.Description);
        // TitleId and DescriptionId may be null; they are forwarded to the header as-is.
        builder.AddComponentParameter(3, "TitleId", this.TitleId);
        builder.AddComponentParameter(4, "DescriptionId", this.DescriptionId);
        builder.CloseComponent();
        builder.AddMarkupContent(5, "\n\n");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "flex justify-end");
        builder.OpenComponent<BbButton>(8);
        builder.AddComponentParameter(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, this.Acknowledge));
        builder.AddAttribute(10, "ChildContent", (RenderFragment)(content =>
        {
            content.AddContent(11, this.Dialog.Options.ButtonText);
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    private void Acknowledge()
    {
        // The Ok result carries null because an alert has nothing to report beyond being
        // acknowledged.
        this.DialogService.Resolve(this.Dialog.Id, DialogResult.Ok(null));
    }

    [Inject]
    private DialogService DialogService { get; set; } = default!;
}
