/*
 * Wraps the primitive accordion item, forwarding Value, Disabled and the caller's content
 * unchanged and adding a bottom border through CssClass.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace TorbeMex.Components;

public class BbAccordionItem : ComponentBase
{
    private string CssClass => ClassNames.cn(
        "border-b",
        Class);

    /// <summary>
    /// EditorRequired only raises a design-time warning, so if Value is omitted the empty string is
    /// still forwarded as the item's Value.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public string Value { get; set; } = string.Empty;

    [Parameter]
    public bool Disabled { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public string? Class { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Primitives.Accordion.BbAccordionItem>(0);
        builder.AddComponentParameter(1, "Value", Value);
        builder.AddComponentParameter(2, "Disabled", Disabled);
        builder.AddComponentParameter(3, "class", CssClass);
        builder.AddMultipleAttributes(4, AdditionalAttributes);
        // The caller's content is rewrapped in a fresh fragment nested inside the primitive item.
        builder.AddAttribute(5, "ChildContent", (RenderFragment)((childBuilder) =>
        {
            childBuilder.AddContent(6, ChildContent);
        }));
        builder.CloseComponent();
    }
}
