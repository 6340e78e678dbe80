using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace TorbeMex.Components;

/// <summary>
///     Inline code typography following shadcn/ui design system.
///     Uses semantic code HTML element for inline code snippets with muted background.
/// </summary>
/// <example>
///     Basic inline code:
///     <BbTypographyInlineCode>useState()</BbTypographyInlineCode>
/// </example>
/// <example>
///     In a paragraph:
///     <BbTypographyP>
///         To create a new state, use the <BbTypographyInlineCode>useState</BbTypographyInlineCode> hook.
///     </BbTypographyP>
/// </example>
/// <example>
///     With custom styling:
///     <BbTypographyInlineCode Class="text-primary">variable</BbTypographyInlineCode>
/// </example>
public class BbTypographyInlineCode : ComponentBase
{
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public string? Class { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Same frame layout as the other typography components; sequence numbers must stay literal
    /// constants, not computed.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "code");
        builder.AddAttribute(1, "class", CssClass);
        // Captured attributes are applied after class, so one named class replaces CssClass rather
        // than merging with it.
        builder.AddMultipleAttributes(2, AdditionalAttributes);
        builder.AddContent(3, ChildContent);
        builder.CloseElement();
    }

    /// <summary>
    /// The bracketed padding values are arbitrary Tailwind sizes; the caller's Class is merged last
    /// so it can override background or font.
    /// </summary>
    private string CssClass => ClassNames.cn(
        "relative rounded bg-muted px-[0.3rem] py-[0.2rem] font-mono text-sm font-semibold",
        Class
    );
}
