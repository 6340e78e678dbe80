using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace TorbeMex.Components;

/// <summary>
/// Represents the visual indicator below active NavigationMenu items.
/// Inspired by shadcn/ui NavigationMenu.
/// </summary>
public class BbNavigationMenuIndicator : ComponentBase
{
    /// <summary>
    /// Decorative arrow under the active item; its data-state styling needs a data-state attribute
    /// supplied through AdditionalAttributes.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", CssClass);
        builder.AddMultipleAttributes(2, AdditionalAttributes);
        builder.AddMarkupContent(3, "<div class=\"relative top-[60%] h-2 w-2 rotate-45 rounded-tl-sm bg-border shadow-md\"></div>");
        builder.CloseElement();

    }

    /// <summary>
    /// Gets or sets additional CSS classes to apply to the indicator.
    /// </summary>
    [Parameter]
    public string? Class { get; set; }

    /// <summary>
    /// Gets or sets additional attributes to apply to the indicator element.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// The visible and hidden animation variants react only to a state attribute given by the
    /// caller.
    /// </summary>
    private string CssClass => ClassNames.cn(
        "top-full z-[1] flex h-1.5 items-end justify-center overflow-hidden",
        "data-[state=visible]:animate-in data-[state=hidden]:animate-out",
        "data-[state=hidden]:fade-out data-[state=visible]:fade-in",
        Class);
}
