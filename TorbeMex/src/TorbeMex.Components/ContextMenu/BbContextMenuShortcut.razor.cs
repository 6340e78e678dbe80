/*
 * Renders a plain span rather than a primitive, holding small, faded, widely spaced text that
 * ml-auto pushes to the far end of the item's flex row.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace TorbeMex.Components;

public class BbContextMenuShortcut : ComponentBase
{
    [Parameter]
    public string? Class { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    private string CssClass => ClassNames.cn(
        "ml-auto text-xs tracking-widest opacity-60",
        Class
    );

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", CssClass);
        // These are added after class, so a "class" entry in AdditionalAttributes replaces the
        // computed one.
        builder.AddMultipleAttributes(2, AdditionalAttributes);
        builder.AddContent(3, ChildContent);
        builder.CloseElement();
    }
}
