/*
 * Draws the "more items" marker used in place of breadcrumb items that are collapsed. It renders a
 * square span marked presentational and aria-hidden, holding an ellipsis icon and a nested span
 * with the sr-only class. The nested span's text comes from the injected localizer under the
 * "Breadcrumb.More" key.
 */
using TorbeMex.Components;
using TorbeMex.Icons.Lucide.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace TorbeMex.Components;

/// <summary>
/// Ellipsis indicator for collapsed breadcrumb items.
/// </summary>
/// <example>
/// <code>
/// &lt;BbBreadcrumbEllipsis /&gt;
/// </code>
/// </example>
public class BbBreadcrumbEllipsis : ComponentBase
{
    [Parameter]
    public string? Class { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// ClassNames.cn receives the caller's Class after the fixed sizing classes. A null Class
    /// leaves only the base classes.
    /// </summary>
    private string CssClass => ClassNames.cn(
        "flex h-9 w-9 items-center justify-center",
        Class);

    [Inject]
    private IBbLocalizer Localizer { get; set; } = default!;
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "role", "presentation");
        builder.AddAttribute(2, "aria-hidden", "true");
        builder.AddAttribute(3, "class", CssClass);
        // These are added after role, aria-hidden and class, so a captured attribute with one of
        // those names replaces the value set above.
        builder.AddMultipleAttributes(4, AdditionalAttributes);
        builder.OpenComponent<LucideIcon>(5);
        builder.AddComponentParameter(6, "Name", "ellipsis");
        builder.AddComponentParameter(7, "Class", "h-4 w-4");
        builder.CloseComponent();
        builder.AddMarkupContent(8, "\n    ");
        builder.OpenElement(9, "span");
        builder.AddAttribute(10, "class", "sr-only");
        // The lookup runs on every render, so it reflects the localizer's current text.
        builder.AddContent(11, Localizer["Breadcrumb.More"]);
        builder.CloseElement();
        builder.CloseElement();
    }
}
