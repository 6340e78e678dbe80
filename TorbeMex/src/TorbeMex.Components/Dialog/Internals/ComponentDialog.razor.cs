/*
 * Hosts a component chosen by the caller inside a dialog. After the shared header, it renders
 * Dialog.ComponentType through DynamicComponent, passing Dialog.Parameters. It also cascades the
 * dialog data as an IDialogReference to that component and its descendants. When Options.ShowClose
 * is set, it draws a top-right close button, and clicking it resolves the dialog through
 * DialogService with a Cancel result.
 */
using TorbeMex.Components.Components.Dialog.Internals.Shared;
using TorbeMex.Icons.Lucide.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace TorbeMex.Components.Components.Dialog.Internals;

public class ComponentDialog : ComponentBase
{
    [Parameter]
    [EditorRequired]
    public ComponentDialogData Dialog { get; set; } = default!;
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
        builder.OpenComponent<CascadingValue<IDialogReference>>(6);
        // The cast publishes the data object under IDialogReference, which is the type a receiving
        // cascading parameter must declare to get it.
        builder.AddComponentParameter(7, "Value", (IDialogReference)this.Dialog);
        // IsFixed tells Blazor the value never changes, so receivers are not subscribed for
        // updates. A different Dialog object supplied later would not reach them.
        builder.AddComponentParameter(8, "IsFixed", true);
        builder.AddAttribute(9, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<DynamicComponent>(10);
            content.AddComponentParameter(11, "Type", this.Dialog.ComponentType);
            // DynamicComponent matches each dictionary key against a parameter name on
            // ComponentType.
            content.AddComponentParameter(12, "Parameters", (IDictionary<string, object>)this.Dialog.Parameters);
            content.CloseComponent();
        }));
        builder.CloseComponent();

        // Without ShowClose, the hosted component is the only content below the header.
        if (this.Dialog.Options.ShowClose)
        {
            builder.OpenElement(13, "button");
            builder.AddAttribute(14, "type", "button");
            builder.AddAttribute(15, "class", "absolute right-4 top-4 rounded-sm opacity-70 ring-offset-background transition-opacity hover:opacity-100 focus:outline-none focus:ring-2 focus:ring-ring focus:ring-offset-2 disabled:pointer-events-none");
            builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.Close));
            builder.OpenComponent<LucideIcon>(17);
            builder.AddComponentParameter(18, "Name", "x");
            builder.AddComponentParameter(19, "Class", "h-4 w-4");
            builder.CloseComponent();
            builder.AddMarkupContent(20, "\n        ");
            builder.OpenElement(21, "span");
            builder.AddAttribute(22, "class", "sr-only");
            // The icon-only button gets its screen-reader text from the localizer entry under the
            // Dialog.Close key.
            builder.AddContent(23, this.Localizer["Dialog.Close"]);
            builder.CloseElement();
            builder.CloseElement();
        }
    }

    private void Close()
    {
        // Close reports Cancel, the same outcome the confirm and prompt dialogs give for their
        // cancel buttons.
        this.DialogService.Resolve(this.Dialog.Id, DialogResult.Cancel());
    }

    [Inject]
    private IBbLocalizer Localizer { get; set; } = default!;
    [Inject]
    private DialogService DialogService { get; set; } = default!;
}
