/*
 * Wraps the primitive accordion in a styled component. Each public parameter is forwarded
 * unchanged to Primitives.Accordion.BbAccordion, Class goes in through CssClass as the "class"
 * parameter, and unmatched attributes are splatted onto that same component. By Blazor convention,
 * the Value/ValueChanged pair lets callers use @bind-Value. DefaultValue and OnValueChange are
 * handed over alongside them, and the primitive decides how the four interact.
 */
using TorbeMex.Primitives;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace TorbeMex.Components;

public class BbAccordion : ComponentBase
{
    private string CssClass => ClassNames.cn(
        Class);

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public HashSet<string>? Value { get; set; }

    [Parameter]
    public EventCallback<HashSet<string>> ValueChanged { get; set; }

    [Parameter]
    public HashSet<string>? DefaultValue { get; set; }

    [Parameter]
    public EventCallback<HashSet<string>> OnValueChange { get; set; }

    [Parameter]
    public AccordionType Type { get; set; }

    [Parameter]
    public bool Collapsible { get; set; }

    [Parameter]
    public string? Class { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals so Blazor's diffing can match frames across renders,
        // so keep them constant and unique when adding parameters.
        builder.OpenComponent<Primitives.Accordion.BbAccordion>(0);
        builder.AddComponentParameter(1, "Value", Value);
        builder.AddComponentParameter(2, "ValueChanged", ValueChanged);
        builder.AddComponentParameter(3, "DefaultValue", DefaultValue);
        builder.AddComponentParameter(4, "OnValueChange", OnValueChange);
        builder.AddComponentParameter(5, "Type", Type);
        builder.AddComponentParameter(6, "Collapsible", Collapsible);
        builder.AddComponentParameter(7, "class", CssClass);
        builder.AddMultipleAttributes(8, AdditionalAttributes);
        // ChildContent is rewrapped in a new fragment, and when it is null AddContent renders
        // nothing inside the accordion.
        builder.AddAttribute(9, "ChildContent", (RenderFragment)((childBuilder) =>
        {
            childBuilder.AddContent(10, ChildContent);
        }));
        builder.CloseComponent();
    }
}
