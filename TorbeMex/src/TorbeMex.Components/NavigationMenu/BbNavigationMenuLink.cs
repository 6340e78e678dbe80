using System.Diagnostics.CodeAnalysis;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;

namespace TorbeMex.Components;

/// <summary>
/// Represents a direct navigation link within the NavigationMenu (not a dropdown trigger).
/// Applies active styling when the link's URL matches the current route.
/// </summary>
public class BbNavigationMenuLink : ComponentBase
{
    /// <summary>
    /// Wraps NavLink so route matching and the active class come from the router instead of from
    /// menu state.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<NavLink>(0);
        builder.AddAttribute(1, "href", Href);
        builder.AddAttribute(2, "class", CssClass);
        // Prefix matching marks the link active on sub-routes too; for example, a link to /docs is
        // highlighted on /docs/install.
        builder.AddAttribute(3, "Match", Match);
        builder.AddAttribute(4, "ActiveClass", ActiveCssClass);
        builder.AddAttribute(5, "role", "menuitem");
        // Removed from the Tab order; focus reaches it through the menu's arrow-key navigation.
        builder.AddAttribute(6, "tabindex", "-1"); // Keyboard navigation support
        // Comes after the defaults, so a caller can override role or tabindex.
        builder.AddMultipleAttributes(7, AdditionalAttributes);
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(childBuilder =>
        {
            childBuilder.AddContent(9, ChildContent);
        }));
        builder.CloseComponent();

    }

    /// <summary>
    /// Gets or sets the URL that the link points to.
    /// </summary>
    [Parameter]
    public string? Href { get; set; }

    /// <summary>
    /// Gets or sets the content of the navigation link.
    /// </summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Gets or sets the NavLink match mode for route matching.
    /// Defaults to Prefix (matches sub-routes).
    /// </summary>
    [Parameter]
    public NavLinkMatch Match { get; set; } = NavLinkMatch.Prefix;

    /// <summary>
    /// Gets or sets additional CSS classes to apply to the navigation link.
    /// </summary>
    [Parameter]
    public string? Class { get; set; }

    /// <summary>
    /// Gets or sets additional attributes to apply to the navigation link element.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    private string CssClass => ClassNames.cn(
        "group inline-flex h-10 w-max items-center justify-center rounded-md bg-background px-4 py-2 text-sm font-medium",
        "transition-colors hover:bg-accent hover:text-accent-foreground",
        "outline-none focus:bg-accent focus:text-accent-foreground focus-visible:ring-2 focus-visible:ring-ring focus-visible:ring-offset-2",
        "disabled:pointer-events-none disabled:opacity-50",
        Class);

    private string ActiveCssClass => "bg-accent/50";
}
