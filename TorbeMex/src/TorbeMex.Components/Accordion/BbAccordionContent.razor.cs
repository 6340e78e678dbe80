/*
 * Wraps the primitive accordion content panel and supplies its collapse animation. The outer
 * component is a one-row grid whose row height moves from 0fr to 1fr while a data-state="open"
 * attribute is present, and two nested divs hold the caller's content.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace TorbeMex.Components;

public class BbAccordionContent : ComponentBase
{
    private string CssClass => ClassNames.cn(
        "grid grid-rows-[0fr] transition-[grid-template-rows] duration-200 ease-out",
        "data-[state=open]:grid-rows-[1fr]",
        Class);

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public string? Class { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Defaults to true and is forwarded as-is, because the height transition in CssClass needs the
    /// content element present in both states to animate.
    /// </summary>
    [Parameter]
    public bool ForceMount { get; set; } = true;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Primitives.Accordion.BbAccordionContent>(0);
        builder.AddComponentParameter(1, "ForceMount", ForceMount);
        builder.AddComponentParameter(2, "class", CssClass);
        builder.AddMultipleAttributes(3, AdditionalAttributes);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)((childBuilder) =>
        {
            // With min-h-0 and overflow-hidden, this grid item can shrink into the 0fr row and
            // clip its content, and the padding sits on the inner div so it is clipped too rather
            // than leaving a visible gap.
            childBuilder.OpenElement(5, "div");
            childBuilder.AddAttribute(6, "class", "overflow-hidden min-h-0");
            childBuilder.OpenElement(7, "div");
            childBuilder.AddAttribute(8, "class", "pb-4 pt-0 text-sm");
            childBuilder.AddContent(9, ChildContent);
            childBuilder.CloseElement();
            childBuilder.CloseElement();
        }));
        builder.CloseComponent();
    }
}
