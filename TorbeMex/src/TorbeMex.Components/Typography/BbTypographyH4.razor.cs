using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace TorbeMex.Components;

/// <summary>
///     Fourth-level heading typography following shadcn/ui design system.
///     Uses semantic h4 HTML element with xl font size and semibold weight.
/// </summary>
/// <example>
///     Basic heading:
///     <BbTypographyH4>Sub-sub-heading</BbTypographyH4>
/// </example>
/// <example>
///     With custom styling:
///     <BbTypographyH4 Class="text-primary">Themed sub-heading</BbTypographyH4>
/// </example>
public class BbTypographyH4 : ComponentBase
{
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public string? Class { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Sequence numbers 0 to 3 are fixed per call site so the diff algorithm can match frames
    /// between renders; keep them constant when editing.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "h4");
        builder.AddAttribute(1, "class", CssClass);
        // Unmatched attributes come after class, so an explicit class passed through
        // AdditionalAttributes overrides the merged CssClass.
        builder.AddMultipleAttributes(2, AdditionalAttributes);
        builder.AddContent(3, ChildContent);
        builder.CloseElement();
    }

    /// <summary>
    /// Caller's Class comes last so ClassNames.cn can let it win over the base utilities; a null
    /// Class leaves the defaults alone.
    /// </summary>
    private string CssClass => ClassNames.cn(
        "scroll-m-20 text-xl font-semibold tracking-tight",
        Class
    );
}
