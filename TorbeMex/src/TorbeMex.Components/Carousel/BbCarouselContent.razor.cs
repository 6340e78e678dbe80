/*
 * Renders the sliding track of a carousel: a clipping outer div and an inner flex row or column.
 * The inner element is shifted by the cascaded CurrentIndex with a CSS transform.
 */
using TorbeMex.Primitives;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace TorbeMex.Components;

public class BbCarouselContent : ComponentBase
{
    [CascadingParameter]
    public BbCarousel? Context { get; set; }

    [Parameter]
    public string? Class { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    private string TransformStyle
    {
        get
        {
            var index = Context?.CurrentIndex ?? 0;
            if (Context?.Orientation == CarouselOrientation.Horizontal)
            {
                // Each item has full basis, so every step of the index moves the track one slide
                // width. Index 2 gives translateX(-200%), animated over 300 ms.
                return $"transform: translateX(-{index * 100}%); transition: transform 300ms ease-in-out;";
            }
            return $"transform: translateY(-{index * 100}%); transition: transform 300ms ease-in-out;";
        }
    }

    private string CssClass => ClassNames.cn(
        "flex",
        Context?.Orientation == CarouselOrientation.Vertical ? "flex-col" : "-ml-4",
        Class
    );

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "overflow-hidden");
        builder.AddMultipleAttributes(2, AdditionalAttributes);
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", CssClass);
        builder.AddAttribute(5, "style", TransformStyle);
        builder.AddContent(6, ChildContent);
        builder.CloseElement();
        builder.CloseElement();
    }
}
