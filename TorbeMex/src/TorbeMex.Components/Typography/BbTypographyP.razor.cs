using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace TorbeMex.Components;

/// <summary>
///     Paragraph typography following shadcn/ui design system.
///     Uses semantic p element with leading-7 line height and responsive top margin.
/// </summary>
/// <example>
///     Basic paragraph:
///     <BbTypographyP>This is a paragraph of text.</BbTypographyP>
/// </example>
/// <example>
///     With custom styling:
///     <BbTypographyP Class="text-justify">Justified text content.</BbTypographyP>
/// </example>
public class BbTypographyP : ComponentBase
{
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public string? Class { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Consecutive BbTypographyP elements get spacing only from the margin rule below, not from
    /// this method.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "p");
        builder.AddAttribute(1, "class", CssClass);
        // Captured attributes come after class, so a class key would drop the spacing rule.
        builder.AddMultipleAttributes(2, AdditionalAttributes);
        builder.AddContent(3, ChildContent);
        builder.CloseElement();
    }

    /// <summary>
    /// The arbitrary variant adds a top margin to every paragraph except the first child of its
    /// parent, so a lone paragraph has no top margin.
    /// </summary>
    private string CssClass => ClassNames.cn(
        "leading-7 [&:not(:first-child)]:mt-6",
        Class
    );
}
