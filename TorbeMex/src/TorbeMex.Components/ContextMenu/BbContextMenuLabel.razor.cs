/*
 * Renders a heading row inside the menu by wrapping the primitive label with small semibold text,
 * an optional left inset and the caller's class. It forwards unmatched attributes and child
 * content.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace TorbeMex.Components;

public class BbContextMenuLabel : ComponentBase
{
    [Parameter]
    public string? Class { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    // Mapped from shadcn inset prop -> pl-8
    [Parameter] public bool Inset { get; set; }

    /// <summary>
    /// With Inset true the list is the base classes, "pl-8", then Class; with Inset false the
    /// middle entry is null.
    /// </summary>
    private string CssClass => ClassNames.cn(
        "px-2 py-1.5 text-sm font-semibold",
        Inset ? "pl-8" : null,
        Class
    );

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Primitives.ContextMenu.BbContextMenuLabel>(0);
        builder.AddComponentParameter(1, "class", CssClass);
        builder.AddMultipleAttributes(2, AdditionalAttributes);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(childBuilder => childBuilder.AddContent(4, ChildContent)));
        builder.CloseComponent();
    }
}
