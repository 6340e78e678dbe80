using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace TorbeMex.Components;

/// <summary>
/// Header section within a widget.
/// </summary>
public class BbDashboardWidgetHeader : ComponentBase
{
    /// <summary>Gets or sets header content.</summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>Gets or sets additional CSS classes.</summary>
    [Parameter]
    public string? Class { get; set; }

    /// <summary>Gets or sets additional HTML attributes.</summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// The border-b separates the header from the content area below it.
    /// </summary>
    private string CssClass => ClassNames.cn(
        "flex items-center px-4 py-3 border-b",
        Class
    );

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", CssClass);
        // Added after class, so a "class" in AdditionalAttributes replaces the computed classes.
        builder.AddMultipleAttributes(2, AdditionalAttributes);
        builder.OpenElement(3, "div");
        // min-w-0 lets this flex child shrink below its content width, so long titles do not push
        // the header wider than the widget.
        builder.AddAttribute(4, "class", "flex-1 min-w-0");
        builder.AddContent(5, ChildContent);
        builder.CloseElement();
        builder.CloseElement();
    }
}
