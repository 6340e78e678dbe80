using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace TorbeMex.Components;

/// <summary>
/// Wraps individual breadcrumb content, typically a link or text element.
/// </summary>
/// <example>
/// <code>
/// &lt;BbBreadcrumbItem&gt;
///     &lt;BbBreadcrumbLink Href="/products"&gt;Products&lt;/BbBreadcrumbLink&gt;
/// &lt;/BbBreadcrumbItem&gt;
/// </code>
/// </example>
public class BbBreadcrumbItem : ComponentBase
{
    [CascadingParameter]
    public BbBreadcrumbList? List { get; set; }

    [Parameter]
    public string? Class { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    private string CssClass => ClassNames.cn(
        "inline-flex items-center gap-1.5",
        Class);
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// This stays 0 unless the cascaded list has AutoSeparator on, so no separator is rendered in
    /// that case.
    /// </summary>
    private int _itemIndex;
    /// <summary>
    /// The list's pass the index was taken in; -1 before the first.
    /// </summary>
    private int _pass = -1;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var list = List;
        // A separator goes before every registered item except the first, so three items yield two
        // separators. Without AutoSeparator, or outside a list, no separator is emitted.
        if (list is not null && list.AutoSeparator && _itemIndex > 0)
        {
            builder.OpenComponent<BbBreadcrumbSeparator>(0);
            // Handed on only when set, so the separator falls back to its chevron otherwise.
            if (list.SeparatorContent is not null)
            {
                builder.AddAttribute(1, "ChildContent", (RenderFragment)((childBuilder) => {
                    childBuilder.AddContent(2, list.SeparatorContent);
                }));
            }
            builder.CloseComponent();
        }
        // The separator is a sibling of this li, not a child, so both sit directly inside the
        // list.
        builder.OpenElement(3, "li");
        builder.AddAttribute(4, "class", CssClass);
        builder.AddMultipleAttributes(5, AdditionalAttributes);
        builder.AddContent(6, ChildContent);
        builder.CloseElement();
    }

    /// <summary>
    /// The index is taken once per pass of the list, so it follows the order in which items receive
    /// parameters after the list resets its counter, and a render of the item alone keeps it.
    /// </summary>
    protected override void OnParametersSet()
    {
        var list = List;
        if (list?.AutoSeparator == true && _pass != list.Pass)
        {
            _pass = list.Pass;
            _itemIndex = List.RegisterItem();
        }
    }
}
