using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace TorbeMex.Components;

/// <summary>
///     Large text typography following shadcn/ui design system.
///     Uses semantic div element with lg font size and semibold weight.
/// </summary>
/// <example>
///     Basic large text:
///     <BbTypographyLarge>Call to action</BbTypographyLarge>
/// </example>
/// <example>
///     With custom styling:
///     <BbTypographyLarge Class="text-primary">Featured content</BbTypographyLarge>
/// </example>
public class BbTypographyLarge : ComponentBase
{
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public string? Class { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Renders a div rather than a heading, so this text does not appear in the document outline.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", CssClass);
        // Attributes added after class win on conflict; a class key here replaces the merged
        // CssClass.
        builder.AddMultipleAttributes(2, AdditionalAttributes);
        builder.AddContent(3, ChildContent);
        builder.CloseElement();
    }

    /// <summary>
    /// Class is merged after the defaults, so caller utilities such as text-primary take
    /// precedence.
    /// </summary>
    private string CssClass => ClassNames.cn(
        "text-lg font-semibold",
        Class
    );
}
