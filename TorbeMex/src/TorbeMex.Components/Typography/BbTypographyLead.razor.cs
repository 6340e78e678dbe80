using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace TorbeMex.Components;

/// <summary>
///     Lead text typography following shadcn/ui design system.
///     Uses semantic p element with xl font size and muted foreground color for introductory text.
/// </summary>
/// <example>
///     Basic lead paragraph:
///     <BbTypographyLead>Modal dialog that interrupts the user with important content.</BbTypographyLead>
/// </example>
/// <example>
///     With custom styling:
///     <BbTypographyLead Class="text-center">Centered introduction</BbTypographyLead>
/// </example>
public class BbTypographyLead : ComponentBase
{
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public string? Class { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Renders a p, so ChildContent must be phrasing content; block children would break the
    /// paragraph in HTML parsing.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "p");
        builder.AddAttribute(1, "class", CssClass);
        // Attributes added after class win on conflict, including a class key.
        builder.AddMultipleAttributes(2, AdditionalAttributes);
        builder.AddContent(3, ChildContent);
        builder.CloseElement();
    }

    /// <summary>
    /// Caller's Class is merged last, so it can replace the muted colour or size.
    /// </summary>
    private string CssClass => ClassNames.cn(
        "text-xl text-muted-foreground",
        Class
    );
}
