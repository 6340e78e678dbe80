using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace TorbeMex.Primitives.Accordion;

/// <summary>
/// The button that opens and closes its accordion item, inside a header element.
/// </summary>
public class BbAccordionTrigger : ComponentBase
{
    [CascadingParameter]
    private BbAccordionItem? Item { get; set; }

    /// <summary>
    /// Gets or sets the header element holding the trigger button.
    /// </summary>
    [Parameter]
    public string As { get; set; } = "h3";

    /// <summary>
    /// Gets or sets the CSS classes of the trigger button.
    /// </summary>
    [Parameter]
    public string? Class { get; set; }

    /// <summary>
    /// Gets or sets the trigger button's content.
    /// </summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Gets or sets additional HTML attributes splatted onto the trigger button.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, As);
        builder.AddAttribute(1, "class", "flex");
        builder.AddAttribute(2, "data-state", Item?.State);
        builder.OpenElement(3, "button");
        builder.AddAttribute(4, "type", "button");
        builder.AddAttribute(5, "id", Item?.TriggerId);
        builder.AddAttribute(6, "aria-controls", Item?.ContentId);
        builder.AddAttribute(7, "aria-expanded", Item?.IsOpen == true ? "true" : "false");
        builder.AddAttribute(8, "data-state", Item?.State);
        builder.AddAttribute(9, "disabled", Item?.Disabled ?? false);
        builder.AddAttribute(10, "class", Class);
        builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Item?.ToggleAsync() ?? Task.CompletedTask));
        builder.AddMultipleAttributes(12, AdditionalAttributes);
        builder.AddContent(13, ChildContent);
        builder.CloseElement();
        builder.CloseElement();
    }
}
