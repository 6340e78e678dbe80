using TorbeMex.Primitives;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace TorbeMex.Components;

/// <summary>
/// Styled wrapper over the primitive accordion. Every selection parameter is forwarded unchanged,
/// so the open/closed state lives in the primitive and not here.
/// </summary>
public class BbAccordion : ComponentBase
{
    /// <summary>
    /// No default classes are added at this level; the result depends only on Class.
    /// </summary>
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

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Sequence numbers are fixed constants so Blazor can match frames between renders. Keep
        // them unique and in source order when adding parameters.
        __builder.OpenComponent<Primitives.Accordion.BbAccordion>(0);
        __builder.AddComponentParameter(1, "Value", Value);
        __builder.AddComponentParameter(2, "ValueChanged", ValueChanged);
        __builder.AddComponentParameter(3, "DefaultValue", DefaultValue);
        __builder.AddComponentParameter(4, "OnValueChange", OnValueChange);
        __builder.AddComponentParameter(5, "Type", Type);
        __builder.AddComponentParameter(6, "Collapsible", Collapsible);
        __builder.AddComponentParameter(7, "class", CssClass);
        __builder.AddMultipleAttributes(8, AdditionalAttributes);
        __builder.AddAttribute(9, "ChildContent", (RenderFragment)((__builder2) =>
        {
            __builder2.AddContent(10, ChildContent);
        }));
        __builder.CloseComponent();
    }
}
