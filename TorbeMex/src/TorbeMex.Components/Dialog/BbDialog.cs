/*
 * Thin wrapper over the primitives dialog that passes each parameter straight through. The two
 * callbacks are re-created with this component as receiver, so invoking them also re-renders the
 * wrapper. Unmatched attributes and the child content are forwarded to the primitive.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace TorbeMex.Components;

public class BbDialog : ComponentBase
{
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public bool? Open { get; set; }

    [Parameter]
    public EventCallback<bool> OpenChanged { get; set; }

    [Parameter]
    public bool DefaultOpen { get; set; }

    [Parameter]
    public EventCallback<bool> OnOpenChange { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Dialogs are modal unless the caller sets false.
    /// </summary>
    [Parameter]
    public bool Modal { get; set; } = true;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<TorbeMex.Primitives.Dialog.BbDialog>(0);
        builder.AddComponentParameter(1, "Open", Open);
        builder.AddComponentParameter(2, "OpenChanged", EventCallback.Factory.Create<bool>(this, OpenChanged));
        builder.AddComponentParameter(3, "DefaultOpen", DefaultOpen);
        builder.AddComponentParameter(4, "OnOpenChange", EventCallback.Factory.Create<bool>(this, OnOpenChange));
        builder.AddComponentParameter(5, "Modal", Modal);
        // Unmatched attributes are passed to the primitive component as extra parameters, so it
        // must accept them.
        builder.AddMultipleAttributes(6, AdditionalAttributes);
        // Child content is wrapped in a new fragment; a null ChildContent adds nothing to the
        // tree.
        builder.AddComponentParameter(7, "ChildContent", (RenderFragment)(content => content.AddContent(8, ChildContent)));
        builder.CloseComponent();
    }
}
