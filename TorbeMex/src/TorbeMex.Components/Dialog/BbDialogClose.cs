/*
 * Thin wrapper over the primitives dialog close control. It forwards AsChild, PreventClose, the
 * click callback, unmatched attributes and the child content unchanged.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace TorbeMex.Components;

public class BbDialogClose : ComponentBase
{
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// True by default, so the child content is used as the close element itself rather than
    /// wrapped.
    /// </summary>
    [Parameter]
    public bool AsChild { get; set; } = true;

    [Parameter]
    public EventCallback<MouseEventArgs> OnClick { get; set; }

    [Parameter]
    public bool PreventClose { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<TorbeMex.Primitives.Dialog.BbDialogClose>(0);
        builder.AddComponentParameter(1, "AsChild", AsChild);
        // Rebinds the caller's handler with this component as receiver, so a click also re-renders
        // this wrapper.
        builder.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
        builder.AddComponentParameter(3, "PreventClose", PreventClose);
        builder.AddMultipleAttributes(4, AdditionalAttributes);
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(content => content.AddContent(6, ChildContent)));
        builder.CloseComponent();
    }
}
