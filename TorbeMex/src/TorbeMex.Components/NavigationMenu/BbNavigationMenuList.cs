using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace TorbeMex.Components;

/// <summary>
/// Represents a horizontal list of navigation menu items.
/// Inspired by shadcn/ui NavigationMenu.
/// </summary>
public class BbNavigationMenuList : ComponentBase
{
    /// <summary>
    /// Horizontal container for the items; the group class lets descendants style themselves from
    /// the list's hover or focus state.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "ul");
        builder.AddAttribute(1, "class", CssClass);
        builder.AddMultipleAttributes(2, AdditionalAttributes);
        builder.AddContent(3, ChildContent);
        builder.CloseElement();

    }

    /// <summary>
    /// Gets or sets the navigation menu items.
    /// </summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Gets or sets additional CSS classes to apply to the navigation menu list.
    /// </summary>
    [Parameter]
    public string? Class { get; set; }

    /// <summary>
    /// Gets or sets additional attributes to apply to the navigation menu list element.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Caller classes come last, so ClassNames.cn can let them take precedence over the defaults.
    /// </summary>
    private string CssClass => ClassNames.cn(
        "group flex flex-1 list-none items-center justify-center space-x-1",
        Class);
}
