/*
 * Renders the data table toolbar: a search box, a popover that lists the columns with visibility
 * checkboxes, and optional caller content on the right. The parent owns both the search text and
 * column visibility. The toolbar only reports changes through OnGlobalSearchChanged and
 * OnColumnVisibilityChanged, then shows whatever values come back as parameters. Typed text is
 * kept in a local field so the input can show it at once, but every parameter update overwrites
 * that field.
 */
using System.Linq.Expressions;
using TorbeMex.Primitives;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace TorbeMex.Components;

/// <summary>
/// The toolbar component for the DataTable, hosting the global search input and the Column Visibility dropdown.
/// </summary>
public class BbDataTableToolbar<TData> : ComponentBase where TData : class
{
    /// <summary>
    /// Gets or sets the callback raised when the user types in the global search.
    /// </summary>
    [Parameter]
    public EventCallback<string> OnGlobalSearchChanged { get; set; }

    /// <summary>
    /// Gets the current global search value.
    /// </summary>
    [Parameter]
    public string GlobalSearchValue { get; set; } = string.Empty;

    /// <summary>
    /// Gets the available columns for visibility toggling.
    /// </summary>
    [Parameter]
    public List<BbDataTable<TData>.ColumnData> Columns { get; set; } = new();

    /// <summary>
    /// Gets or sets the callback raised when the visibility of a column changes.
    /// </summary>
    [Parameter]
    public Action<string, bool>? OnColumnVisibilityChanged { get; set; }

    /// <summary>
    /// Gets or sets additional action buttons or content to render in the right side of the toolbar.
    /// </summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Gets or sets additional HTML attributes.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    [Inject] private IBbLocalizer Localizer { get; set; } = default!;

    /// <summary>
    /// Local copy of the search text, bound to the input. It is seeded from GlobalSearchValue and
    /// updated on each keystroke.
    /// </summary>
    private string _searchValue = string.Empty;

    /// <inheritdoc />
    protected override void OnParametersSet()
    {
        // Runs on every parameter update, including the re-render the parent does after a search
        // callback. If the parent passes back a value other than the one typed, the input shows
        // the parent's value instead.
        _searchValue = GlobalSearchValue;
    }

    private async Task HandleSearchChanged()
    {
        // With no handler bound, the typed text still lives in _searchValue, but nothing outside
        // the toolbar learns of it.
        if (OnGlobalSearchChanged.HasDelegate)
        {
            await OnGlobalSearchChanged.InvokeAsync(_searchValue);
        }
    }

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex items-center justify-between gap-2 py-4");
        builder.AddMultipleAttributes(2, AdditionalAttributes);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "flex flex-1 items-center gap-2");

        builder.OpenComponent<BbInput>(5);
        builder.AddComponentParameter(6, "Placeholder", Localizer["DataTable.Search"]);
        builder.AddComponentParameter(7, "Class", "h-8 w-[150px] lg:w-[250px]");
        builder.AddComponentParameter(8, "Value", _searchValue);
        builder.AddComponentParameter(9, "ValueChanged", EventCallback.Factory.Create<string>(this, async value =>
        {
            // The field is assigned before HandleSearchChanged runs, because that method reads
            // _searchValue rather than taking the new text as an argument.
            _searchValue = value;
            await HandleSearchChanged();
        }));
        builder.AddComponentParameter(10, "ValueExpression", (Expression<Func<string>>)(() => _searchValue));
        builder.CloseComponent();

        builder.OpenComponent<BbPopover>(11);
        // The popover body is built by RenderColumnsPopover, which splits it into a trigger button
        // and a content panel holding the column list.
        builder.AddComponentParameter(12, "ChildContent", (RenderFragment)RenderColumnsPopover);
        builder.CloseComponent();

        builder.CloseElement();

        if (ChildContent != null)
        {
            // These sequence numbers only need to be distinct within this method. The fragments
            // built elsewhere get their own builder and number from 0 again.
            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "flex items-center gap-2");
            builder.AddContent(47, ChildContent);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void RenderColumnsPopover(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BbPopoverTrigger>(0);
        // The nested lambdas keep counting upward (2 through 8) because they write into their own
        // fragment's builder, separate from this one.
        builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(triggerBuilder =>
        {
            triggerBuilder.OpenComponent<BbButton>(2);
            triggerBuilder.AddComponentParameter(3, "Variant", ButtonVariant.Outline);
            triggerBuilder.AddComponentParameter(4, "Size", ButtonSize.Small);
            triggerBuilder.AddComponentParameter(5, "Class", "h-8 ms-auto");
            triggerBuilder.AddComponentParameter(6, "ChildContent", (RenderFragment)(buttonBuilder =>
            {
                buttonBuilder.AddMarkupContent(7, "<svg class=\"w-4 h-4 me-2\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M9 5H7a2 2 0 00-2 2v12a2 2 0 002 2h10a2 2 0 002-2V7a2 2 0 00-2-2h-2M9 5a2 2 0 002 2h2a2 2 0 002-2M9 5a2 2 0 012-2h2a2 2 0 012 2\"></path></svg>\n                    ");
                buttonBuilder.AddContent(8, Localizer["DataTable.Columns"]);
            }));
            triggerBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<BbPopoverContent>(9);
        builder.AddComponentParameter(10, "Class", "w-[200px] p-0");
        builder.AddComponentParameter(11, "Side", PopoverSide.Bottom);
        builder.AddComponentParameter(12, "Align", PopoverAlign.End);
        builder.AddComponentParameter(13, "ChildContent", (RenderFragment)RenderColumnList);
        builder.CloseComponent();
    }

    private void RenderColumnList(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "p-4 space-y-2");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "text-sm font-medium mb-3");
        builder.AddContent(4, Localizer["DataTable.ToggleColumns"]);
        builder.CloseElement();

        // Every column reuses the same sequence numbers 5 to 14 and sets no key, so Blazor's diff
        // matches rows by their position in Columns.
        foreach (var column in Columns)
        {
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "flex items-center gap-2 p-2 hover:bg-accent rounded-sm transition-colors");
            // Stops clicks inside a row from reaching handlers on enclosing elements.
            builder.AddEventStopPropagationAttribute(7, "onclick", true);

            builder.OpenComponent<BbCheckbox>(8);
            builder.AddComponentParameter(9, "Checked", column.Visible);
            builder.AddComponentParameter(10, "CheckedChanged", EventCallback.Factory.Create<bool>(this, isChecked =>
            {
                // The callback is a plain Action, so it is invoked synchronously and skipped when
                // null. Because the EventCallback was created with this as receiver, the toolbar
                // still re-renders afterwards.
                OnColumnVisibilityChanged?.Invoke(column.Id, isChecked);
            }));
            builder.CloseComponent();

            builder.OpenElement(11, "span");
            builder.AddAttribute(12, "class", "text-sm select-none cursor-pointer");
            builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                // A click on the label sends the opposite of the visibility read at click time.
                // For example, a column with Visible true reports (Id, false). The toolbar never
                // changes Visible itself; the checkbox only changes once the parent supplies
                // updated Columns.
                OnColumnVisibilityChanged?.Invoke(column.Id, !column.Visible);
            }));
            builder.AddContent(14, column.Header);
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
