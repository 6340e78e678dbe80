using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace TorbeMex.Components;

/// <summary>
///     Small text typography following shadcn/ui design system.
///     Uses semantic small element with sm font size, medium weight, and no line height.
/// </summary>
/// <example>
///     Basic small text:
///     <BbTypographySmall>This is small text.</BbTypographySmall>
/// </example>
/// <example>
///     With custom styling:
///     <BbTypographySmall Class="text-muted">De-emphasized text</BbTypographySmall>
/// </example>
public class BbTypographySmall : ComponentBase
{
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public string? Class { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Renders a small element, which is inline, so width and vertical margins behave as for inline
    /// text.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "small");
        builder.AddAttribute(1, "class", CssClass);
        // Captured attributes come after class and override it on a name clash.
        builder.AddMultipleAttributes(2, AdditionalAttributes);
        builder.AddContent(3, ChildContent);
        builder.CloseElement();
    }

    /// <summary>
    /// leading-none sets line height to 1, so wrapped lines sit tightly; Class merges last to
    /// adjust it.
    /// </summary>
    private string CssClass => ClassNames.cn(
        "text-sm font-medium leading-none",
        Class
    );
}
