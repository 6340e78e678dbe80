using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace TorbeMex.Components;

public class BbAccordionContent : ComponentBase
{
    /// <summary>
    /// Rows go from 0fr to 1fr when the primitive marks the panel data-state=open. This animates
    /// height without measuring the content. Class comes last so callers can extend these defaults.
    /// </summary>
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
    /// Defaults to true because the row transition needs the panel present while closed.
    /// </summary>
    [Parameter]
    public bool ForceMount { get; set; } = true;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<Primitives.Accordion.BbAccordionContent>(0);
        __builder.AddComponentParameter(1, "ForceMount", ForceMount);
        __builder.AddComponentParameter(2, "class", CssClass);
        __builder.AddMultipleAttributes(3, AdditionalAttributes);
        __builder.AddAttribute(4, "ChildContent", (RenderFragment)((__builder2) =>
        {
            __builder2.OpenElement(5, "div");
            // min-h-0 lets the single grid row shrink to zero, and overflow-hidden clips the
            // content while collapsed.
            __builder2.AddAttribute(6, "class", "overflow-hidden min-h-0");
            __builder2.OpenElement(7, "div");
            __builder2.AddAttribute(8, "class", "pb-4 pt-0 text-sm");
            __builder2.AddContent(9, ChildContent);
            __builder2.CloseElement();
            __builder2.CloseElement();
        }));
        __builder.CloseComponent();
    }
}
