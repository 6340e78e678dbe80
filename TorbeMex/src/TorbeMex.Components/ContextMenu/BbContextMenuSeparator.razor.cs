/*
 * Renders a thin horizontal divider through the primitive separator, with no child content. It
 * uses a one-pixel-high muted background plus the caller's class and unmatched attributes.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace TorbeMex.Components;

public class BbContextMenuSeparator : ComponentBase
{
    [Parameter]
    public string? Class { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    private string CssClass => ClassNames.cn(
        "-mx-1 my-1 h-px bg-muted",
        Class
    );

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Primitives.ContextMenu.BbContextMenuSeparator>(0);
        builder.AddComponentParameter(1, "class", CssClass);
        builder.AddMultipleAttributes(2, AdditionalAttributes);
        builder.CloseComponent();
    }
}
