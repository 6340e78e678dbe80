using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace TorbeMex.Components;

/// <summary>
///     Muted text typography following shadcn/ui design system.
///     Uses semantic p element with sm font size and muted foreground color for secondary information.
/// </summary>
/// <example>
///     Basic muted text:
///     <BbTypographyMuted>Enter your email address.</BbTypographyMuted>
/// </example>
/// <example>
///     With custom styling:
///     <BbTypographyMuted Class="text-center">Centered supporting text</BbTypographyMuted>
/// </example>
public class BbTypographyMuted : ComponentBase
{
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public string? Class { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Renders a p, so nested block elements in ChildContent are not valid inside it.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "p");
        builder.AddAttribute(1, "class", CssClass);
        // Attributes captured here come after class and override it on a name clash.
        builder.AddMultipleAttributes(2, AdditionalAttributes);
        builder.AddContent(3, ChildContent);
        builder.CloseElement();
    }

    /// <summary>
    /// Class is merged after the defaults; passing another text colour overrides the muted
    /// foreground.
    /// </summary>
    private string CssClass => ClassNames.cn(
        "text-sm text-muted-foreground",
        Class
    );
}
