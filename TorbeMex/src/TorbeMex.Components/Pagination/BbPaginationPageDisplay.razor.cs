namespace TorbeMex.Components;

/// <summary>
/// Pagination page display component showing current page position.
/// </summary>
public class BbPaginationPageDisplay : Microsoft.AspNetCore.Components.ComponentBase
{
    /// <summary>
    /// Cascading pagination context from BbPagination parent.
    /// </summary>
    [Microsoft.AspNetCore.Components.CascadingParameter]
    private PaginationContext? Context { get; set; }

    /// <summary>
    /// Gets or sets additional CSS classes to apply to the component.
    /// </summary>
    [Microsoft.AspNetCore.Components.Parameter]
    public string? Class { get; set; }

    /// <summary>
    /// Gets or sets additional HTML attributes to apply to the container element.
    /// </summary>
    [Microsoft.AspNetCore.Components.Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Gets or sets the format string for the display.
    /// Uses {0} for current page and {1} for total pages.
    /// Defaults to localized "Page {0} of {1}".
    /// </summary>
    [Microsoft.AspNetCore.Components.Parameter]
    public string? Format { get; set; }

    /// <summary>
    /// Gets the effective format, using localizer default if Format is not provided.
    /// </summary>
    private string EffectiveFormat => Format ?? Localizer["Pagination.PageFormat"];

    /// <summary>
    /// Gets or sets custom content to display.
    /// Rendered when no pagination state is available.
    /// </summary>
    [Microsoft.AspNetCore.Components.Parameter]
    public Microsoft.AspNetCore.Components.RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// The fixed 100px width keeps neighbouring controls from shifting as the digit count changes,
    /// for example from "Page 9 of 10" to "Page 10 of 10".
    /// </summary>
    private string CssClass => ClassNames.cn(
        "flex w-[100px] items-center justify-center text-sm font-medium",
        Class);

    /// <summary>
    /// Renders the formatted page position, or the custom content without pagination state.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", CssClass);
        builder.AddMultipleAttributes(2, AdditionalAttributes);

        // ChildContent is used only as the fallback when there is no state; with a context it is
        // ignored.
        if (Context?.State is not null)
        {
            var state = Context.State;
            builder.OpenElement(3, "span");
            // The format gets the page as {0} and the total as {1}; for example "Page {0} of {1}"
            // with page 3 of 12 gives "Page 3 of 12". Any other placeholder index makes
            // string.Format throw.
            builder.AddContent(4, string.Format(EffectiveFormat, state.CurrentPage, state.TotalPages));
            builder.CloseElement();
        }
        else
        {
            builder.AddContent(5, ChildContent);
        }

        builder.CloseElement();
    }

    [Microsoft.AspNetCore.Components.Inject]
    private IBbLocalizer Localizer { get; set; } = default!;
}
