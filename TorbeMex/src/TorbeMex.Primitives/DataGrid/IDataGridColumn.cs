using Microsoft.AspNetCore.Components;

namespace TorbeMex.Primitives.DataGrid;

/// <summary>
/// A column a data grid renders: its header, its cells and how it is laid out.
/// </summary>
/// <typeparam name="TData">The type of the rows.</typeparam>
public interface IDataGridColumn<TData>
{
    /// <summary>Gets the header text, used when there is no header template.</summary>
    string Title { get; }

    /// <summary>Gets whether the column can be sorted.</summary>
    bool Sortable { get; }

    /// <summary>Gets whether the column can be filtered.</summary>
    bool Filterable { get; }

    /// <summary>Gets whether the column is shown.</summary>
    bool Visible { get; }

    /// <summary>Gets the CSS width, or null for automatic.</summary>
    string Width { get; }

    /// <summary>Gets whether the user may hide the column.</summary>
    bool Hideable { get; }

    /// <summary>Gets whether the user may resize the column.</summary>
    bool Resizable { get; }

    /// <summary>Gets whether the user may move the column.</summary>
    bool Reorderable { get; }

    /// <summary>Gets the side the column sticks to while scrolling sideways.</summary>
    ColumnPinning Pinned { get; }

    /// <summary>Gets the cell template.</summary>
    RenderFragment<DataGridCellContext<TData>> CellTemplate { get; }

    /// <summary>Gets the header template.</summary>
    RenderFragment<DataGridHeaderContext<TData>> HeaderTemplate { get; }

    /// <summary>Gets extra CSS classes of the cells.</summary>
    string CellClass { get; }

    /// <summary>Gets extra CSS classes of the header cell.</summary>
    string HeaderClass { get; }

    /// <summary>Gets whether cell text stays on one line.</summary>
    bool NoWrap { get; }

    /// <summary>Gets the summary computed over the column.</summary>
    AggregateFunction Aggregate { get; }
}

/// <summary>
/// What a cell template renders: one row.
/// </summary>
public class DataGridCellContext<TData>
{
    /// <summary>Gets the row's item.</summary>
    public required TData Item { get; init; }
}

/// <summary>
/// What a header template renders: the column it heads.
/// </summary>
public class DataGridHeaderContext<TData>
{
    /// <summary>Gets the column.</summary>
    public required IDataGridColumn<TData> Column { get; init; }
}

/// <summary>
/// Side a column is pinned to.
/// </summary>
public enum ColumnPinning
{
    /// <summary>Not pinned.</summary>
    None,

    /// <summary>Sticks to the left edge.</summary>
    Left,

    /// <summary>Sticks to the right edge.</summary>
    Right
}

/// <summary>
/// Summary of a column's values.
/// </summary>
public enum AggregateFunction
{
    /// <summary>No summary.</summary>
    None
}
