/*
 * Renders the mark between breadcrumb items as an li element that is presentational and hidden
 * from assistive technology. It holds the caller's ChildContent, or a chevron-right icon when none
 * is given. BbBreadcrumbItem renders one before every item but the first when the list's
 * AutoSeparator is on. It passes the list's SeparatorContent only when that content is set.
 */
using TorbeMex.Icons.Lucide.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace TorbeMex.Components;

/// <summary>
/// Visual separator between breadcrumb items. Renders a chevron-right icon by default.
/// </summary>
/// <example>
/// <code>
/// &lt;BbBreadcrumbSeparator /&gt;
/// </code>
/// </example>
public class BbBreadcrumbSeparator : ComponentBase
{
    [Parameter]
    public string? Class { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// The [&amp;&gt;svg] variants size any direct svg child, so custom icon content matches the
    /// default chevron's 3.5 size.
    /// </summary>
    private string CssClass => ClassNames.cn(
        "[&>svg]:w-3.5 [&>svg]:h-3.5",
        Class);
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "li");
        builder.AddAttribute(1, "role", "presentation");
        builder.AddAttribute(2, "aria-hidden", "true");
        builder.AddAttribute(3, "class", CssClass);
        builder.AddMultipleAttributes(4, AdditionalAttributes);
        // Each branch has its own sequence numbers (5, and 6 to 8), so the renderer sees a switch
        // between custom content and the default icon as a change of structure.
        if (ChildContent is not null)
        {
            builder.AddContent(5, ChildContent);
        }
        else
        {
            builder.OpenComponent<LucideIcon>(6);
            builder.AddComponentParameter(7, "Name", "chevron-right");
            builder.AddComponentParameter(8, "Class", "h-3.5 w-3.5");
            builder.CloseComponent();
        }
        builder.CloseElement();
    }
}
