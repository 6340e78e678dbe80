/*
 * Renders the primitive menu content panel with popover styling and entrance animation classes. It
 * passes Loop, the combined class string and any unmatched attributes through, and wraps the
 * children in a padded div.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace TorbeMex.Components;

public class BbContextMenuContent : ComponentBase
{
    [Parameter]
    public string? Class { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public bool Loop { get; set; } = true;

    /// <summary>
    /// The caller's Class goes last, after the base and animation classes.
    /// </summary>
    private string CssClass => ClassNames.cn(
        "min-w-[8rem] overflow-hidden rounded-md border bg-popover text-popover-foreground shadow-md outline-none",
        "animate-in fade-in-0 zoom-in-95",
        Class
    );

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Primitives.ContextMenu.BbContextMenuContent>(0);
        builder.AddComponentParameter(1, "Loop", Loop);
        builder.AddComponentParameter(2, "class", CssClass);
        builder.AddMultipleAttributes(3, AdditionalAttributes);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(childBuilder =>
        {
            // The p-1 padding here is what BbContextMenuSeparator's -mx-1 offsets, so a separator
            // reaches the panel edges.
            childBuilder.OpenElement(5, "div");
            childBuilder.AddAttribute(6, "class", "p-1");
            childBuilder.AddContent(7, ChildContent);
            childBuilder.CloseElement();
        }));
        builder.CloseComponent();
    }
}
