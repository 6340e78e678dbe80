using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace TorbeMex.Components;

/// <summary>
/// The root breadcrumb component. Provides cascading state for items.
/// </summary>
/// <example>
/// <code>
/// &lt;BbBreadcrumbList AutoSeparator&gt;
///     &lt;BbBreadcrumbItem&gt;
///         &lt;BbBreadcrumbLink Href="/"&gt;Home&lt;/BbBreadcrumbLink&gt;
///     &lt;/BbBreadcrumbItem&gt;
///     &lt;BbBreadcrumbItem&gt;
///         &lt;BbBreadcrumbPage&gt;Current&lt;/BbBreadcrumbPage&gt;
///     &lt;/BbBreadcrumbItem&gt;
/// &lt;/BbBreadcrumbList&gt;
/// </code>
/// </example>
public class BbBreadcrumbList : ComponentBase
{
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// When true, automatically renders separators between breadcrumb items.
    /// Defaults to false — use &lt;BbBreadcrumbSeparator /&gt; explicitly instead.
    /// </summary>
    [Parameter]
    public bool AutoSeparator { get; set; }

    /// <summary>
    /// Custom content for auto-rendered separators (only used when AutoSeparator is true).
    /// Defaults to a chevron-right icon when AutoSeparator is true and no custom content is provided.
    /// </summary>
    [Parameter]
    public RenderFragment? SeparatorContent { get; set; }

    private int _itemCount;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Items find their list through this cascading value. An item placed outside any list gets
        // null and renders no auto separator.
        builder.OpenComponent<CascadingValue<BbBreadcrumbList>>(0);
        builder.AddAttribute(1, "Value", this);
        // Fixed: a change notice would hand the items their parameters a second time and number
        // them on past the reset. Items pick up fresh indexes as the list renders them again.
        builder.AddAttribute(2, "IsFixed", true);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)((childBuilder) => {
            childBuilder.AddContent(4, ChildContent);
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Returns the count before incrementing, so the first item gets 0, the next 1, and so on.
    /// </summary>
    internal int RegisterItem() => _itemCount++;

    /// <summary>
    /// Counts the list's parameter sets, so an item can tell a new numbering pass from a render
    /// of its own.
    /// </summary>
    internal int Pass { get; private set; }

    /// <summary>
    /// Resets the counter each time the list gets parameters, so the items re-registering below it
    /// are numbered from 0 again instead of continuing from an earlier pass.
    /// </summary>
    protected override void OnParametersSet()
    {
        _itemCount = 0;
        Pass++;
    }
}
