using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace TorbeMex.Components;

/// <summary>
/// Pagination page size selector component that allows users to change items per page.
/// </summary>
public class BbPaginationPageSizeSelector : ComponentBase
{
    /// <summary>
    /// Cascading pagination context from BbPagination parent.
    /// </summary>
    [CascadingParameter]
    private PaginationContext? Context { get; set; }
    /// <summary>
    /// This flag keeps OnParametersSet from syncing before OnInitialized has run.
    /// </summary>
    private bool _initialized;
    /// <summary>
    /// The select works with strings, so the size is held as text; "10" is used only until a
    /// context state supplies its own value.
    /// </summary>
    private string _pageSizeValue = "10";

    /// <summary>
    /// Gets or sets additional CSS classes to apply to the component.
    /// </summary>
    [Parameter]
    public string? Class { get; set; }

    /// <summary>
    /// Gets or sets additional HTML attributes to apply to the container element.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Gets or sets additional CSS classes to apply to the trigger button.
    /// </summary>
    [Parameter]
    public string? TriggerClass { get; set; }

    /// <summary>
    /// Gets or sets whether to show the label (default: true).
    /// </summary>
    [Parameter]
    public bool ShowLabel { get; set; } = true;

    /// <summary>
    /// Gets or sets the label text.
    /// If not specified, defaults to localized "Rows per page".
    /// </summary>
    [Parameter]
    public string? Label { get; set; }

    /// <summary>
    /// Gets the effective label, using localizer default if Label is not provided.
    /// </summary>
    private string EffectiveLabel => Label ?? Localizer["Pagination.RowsPerPage"];

    /// <summary>
    /// Gets or sets the available page size options.
    /// If not specified, uses the context's PageSizes or defaults to [10, 20, 50, 100].
    /// </summary>
    [Parameter]
    public int[]? PageSizes { get; set; }

    /// <summary>
    /// Gets or sets a callback that is invoked when the page size changes (two-way binding).
    /// </summary>
    [Parameter]
    public EventCallback<int> OnPageSizeChanged { get; set; }

    /// <summary>
    /// Gets the effective page sizes to display.
    /// </summary>
    private int[] EffectivePageSizes => PageSizes ?? Context?.PageSizes ?? [10, 20, 50, 100];

    /// <summary>
    /// Called when the component is initialized.
    /// Sets initial value from context.
    /// </summary>
    protected override void OnInitialized()
    {
        // Initialize from context
        if (Context?.State is not null)
        {
            _pageSizeValue = Context.State.PageSize.ToString();
        }
        _initialized = true;
    }

    /// <summary>
    /// Syncs _pageSizeValue with context.State.PageSize before render.
    /// This ensures the UI stays in sync with external state changes.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (_initialized && Context?.State is not null)
        {
            var currentPageSize = Context.State.PageSize.ToString();
            // The value is overwritten with the state's page size on every parameter set, so
            // external changes take over from the last selection.
            if (_pageSizeValue != currentPageSize)
            {
                _pageSizeValue = currentPageSize;
            }
        }
    }

    /// <summary>
    /// Renders the optional label and a select listing the page size options.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", CssClass);
        builder.AddMultipleAttributes(2, AdditionalAttributes);

        if (ShowLabel)
        {
            builder.OpenElement(3, "p");
            builder.AddAttribute(4, "class", "text-sm font-medium");
            builder.AddContent(5, EffectiveLabel);
            builder.CloseElement();
        }

        builder.OpenComponent<BbSelect<string>>(6);
        // Value must match one of the item values exactly; a state size missing from
        // EffectivePageSizes leaves no item matching.
        builder.AddComponentParameter(7, "Value", _pageSizeValue);
        builder.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<string>(this, HandlePageSizeChanged));
        builder.AddComponentParameter(9, "ChildContent", (RenderFragment)(select =>
        {
            select.OpenComponent<BbSelectTrigger<string>>(10);
            select.AddComponentParameter(11, "Class", TriggerCssClass);
            select.AddComponentParameter(12, "ChildContent", (RenderFragment)(trigger =>
            {
                trigger.OpenComponent<BbSelectValue>(13);
                trigger.CloseComponent();
            }));
            select.CloseComponent();

            select.OpenComponent<BbSelectContent<string>>(15);
            select.AddComponentParameter(16, "ChildContent", (RenderFragment)(items =>
            {
                foreach (var size in EffectivePageSizes)
                {
                    items.OpenComponent<BbSelectItem<string>>(17);
                    // Option values are size.ToString() so they compare equal to the stored value,
                    // which is produced the same way.
                    items.AddComponentParameter(18, "Value", size.ToString());
                    items.AddComponentParameter(19, "ChildContent", (RenderFragment)(item => item.AddContent(20, size)));
                    items.CloseComponent();
                }
            }));
            select.CloseComponent();
        }));
        builder.CloseComponent();

        builder.CloseElement();
    }

    private async Task HandlePageSizeChanged(string? newValue)
    {
        // The raw string is stored before parsing, so a value that does not parse still shows as
        // selected, but the state and callbacks stay untouched.
        _pageSizeValue = newValue!;

        if (int.TryParse(newValue, out var newSize))
        {
            // Update context state if available
            if (Context?.State is not null && newSize != Context.State.PageSize)
            {
                Context.State.PageSize = newSize;
                // Resetting to page 1 keeps the current page within range, since the page count
                // falls as the page size grows.
                Context.State.CurrentPage = 1; // Reset to first page when page size changes

                // Notify parent component that page size changed
                if (Context.OnPageSizeChanged is not null)
                {
                    // The state is updated first, so the parent already sees the new size and page
                    // 1 when this runs.
                    await Context.OnPageSizeChanged(newSize);
                }
            }

            // Also invoke the component's OnPageSizeChanged callback if specified
            if (OnPageSizeChanged.HasDelegate)
            {
                await OnPageSizeChanged.InvokeAsync(newSize);
            }
        }
    }

    private string CssClass => ClassNames.cn(
        "flex items-center gap-2",
        Class);

    private string TriggerCssClass => ClassNames.cn(
        "h-8 w-[70px]",
        TriggerClass);

    [Microsoft.AspNetCore.Components.Inject]
    private IBbLocalizer Localizer { get; set; } = default!;
}
