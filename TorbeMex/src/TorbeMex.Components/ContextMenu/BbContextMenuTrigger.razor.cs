/*
 * Wraps the primitive trigger around the child content and forwards the caller's class and
 * unmatched attributes. w-fit makes the wrapper shrink to the content's width rather than fill its
 * container.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace TorbeMex.Components;

public class BbContextMenuTrigger : ComponentBase
{
    [Parameter]
    public string? Class { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    private string CssClass => ClassNames.cn(
        "w-fit", // Simple wrapper
        Class
    );

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Primitives.ContextMenu.BbContextMenuTrigger>(0);
        builder.AddComponentParameter(1, "class", CssClass);
        builder.AddMultipleAttributes(2, AdditionalAttributes);
        // ChildContent is wrapped in a new fragment rather than passed directly; a null
        // ChildContent renders nothing inside.
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(childBuilder => childBuilder.AddContent(4, ChildContent)));
        builder.CloseComponent();
    }
}
