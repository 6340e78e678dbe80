/*
 * Renders a confirmation dialog with the shared header and two buttons whose labels come from
 * Dialog.Options. Cancel resolves the dialog through DialogService with a Cancel result. Confirm
 * resolves it with Ok(true), so a confirmation and a cancellation reach the service as distinct
 * results.
 */
using TorbeMex.Components.Components.Dialog.Internals.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace TorbeMex.Components.Components.Dialog.Internals;

public class ConfirmDialog : ComponentBase
{
    [Parameter]
    [EditorRequired]
    public ConfirmDialogData Dialog { get; set; } = default!;
    [Parameter]
    public string? TitleId { get; set; }
    [Parameter]
    public string? DescriptionId { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DialogHeader>(0);
        builder.AddComponentParameter(1, "Title", this.Dialog.Title);
        builder.AddComponentParameter(2, "Description", this.Dialog.Description);
        builder.AddComponentParameter(3, "TitleId", this.TitleId);
        builder.AddComponentParameter(4, "DescriptionId", this.DescriptionId);
        builder.CloseComponent();
        builder.AddMarkupContent(5, "\n\n");
        builder.OpenElement(6, "div");
        // On narrow screens, flex-col-reverse stacks the confirm button above cancel even though
        // cancel comes first in the markup. From the sm breakpoint they sit in a row,
        // right-aligned with spacing.
        builder.AddAttribute(7, "class", "flex flex-col-reverse sm:flex-row sm:justify-end sm:space-x-2");

        builder.OpenComponent<BbButton>(8);
        // The cancel button is always the Outline variant, whatever the options say.
        builder.AddComponentParameter(9, "Variant", ButtonVariant.Outline);
        builder.AddComponentParameter(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, this.Cancel));
        builder.AddAttribute(11, "ChildContent", (RenderFragment)(content =>
        {
            content.AddContent(12, this.Dialog.Options.CancelText);
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(13, "\n\n    ");

        builder.OpenComponent<BbButton>(14);
        // Destructive switches only the confirm button to the Destructive variant; otherwise it
        // uses Default.
        builder.AddComponentParameter(15, "Variant", this.Dialog.Options.Destructive ? ButtonVariant.Destructive : ButtonVariant.Default);
        builder.AddComponentParameter(16, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, this.Confirm));
        builder.AddAttribute(17, "ChildContent", (RenderFragment)(content =>
        {
            content.AddContent(18, this.Dialog.Options.ConfirmText);
        }));
        builder.CloseComponent();

        builder.CloseElement();
    }

    private void Cancel()
    {
        this.DialogService.Resolve(this.Dialog.Id, DialogResult.Cancel());
    }

    private void Confirm()
    {
        // Ok carries true here, whereas the alert dialog's Ok carries null.
        this.DialogService.Resolve(this.Dialog.Id, DialogResult.Ok(true));
    }

    [Inject]
    private DialogService DialogService { get; set; } = default!;
}
