using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace TorbeMex.Components;

/// <summary>
/// A group container for combobox items with an optional group label.
/// </summary>
public class BbComboboxGroup : ComponentBase
{
    /// <summary>
    /// The optional group label displayed above the items.
    /// </summary>
    [Parameter] public string? Label { get; set; }

    /// <summary>
    /// CSS classes for the group label.
    /// </summary>
    [Parameter] public string? LabelClass { get; set; }

    /// <summary>
    /// The items to display in this group.
    /// </summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Gets or sets additional HTML attributes to be rendered on the group.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    private string LabelCssClass => ClassNames.cn(
        "px-2 py-1.5 text-xs font-semibold text-muted-foreground",
        LabelClass
    );

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BbCommandGroup>(0);
        builder.AddMultipleAttributes(1, AdditionalAttributes);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(group =>
        {
            // A null, empty or whitespace label renders no header element, leaving only the items
            // inside the command group.
            if (!string.IsNullOrWhiteSpace(Label))
            {
                group.OpenElement(3, "div");
                group.AddAttribute(4, "class", LabelCssClass);
                group.AddContent(5, Label);
                group.CloseElement();
            }
            group.AddContent(6, ChildContent);
        }));
        builder.CloseComponent();
    }
}
