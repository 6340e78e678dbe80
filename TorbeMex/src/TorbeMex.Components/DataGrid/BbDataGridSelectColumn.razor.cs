using System;
using System.Linq.Expressions;
using TorbeMex.Primitives.DataGrid;
using Microsoft.AspNetCore.Components;

namespace TorbeMex.Components;

/// <summary>
/// A select column that renders a checkbox for row selection in a DataGrid.
/// Place inside BbDataGrid as the first column.
/// </summary>
/// <typeparam name="TData">The type of data in the table.</typeparam>
public partial class BbDataGridSelectColumn<TData> : ComponentBase, IDataGridColumn<TData> where TData : class
{
    /// <summary>
    /// Built-in select column identifier.
    /// </summary>
    public string ColumnId => "__select";

    /// <summary>
    /// Explicit implementations keep these fixed answers off the public surface. Only Width,
    /// Pinned, CellClass and HeaderClass pass through settable members; the rest are constant, so
    /// the column never sorts, filters, hides, resizes or reorders.
    /// </summary>
    string IDataGridColumn<TData>.Title => null!;
    bool IDataGridColumn<TData>.Sortable => false;
    bool IDataGridColumn<TData>.Filterable => false;
    bool IDataGridColumn<TData>.Visible => true;
    string IDataGridColumn<TData>.Width => Width;
    bool IDataGridColumn<TData>.Hideable => false;
    bool IDataGridColumn<TData>.Resizable => false;
    bool IDataGridColumn<TData>.Reorderable => false;
    ColumnPinning IDataGridColumn<TData>.Pinned => Pinned;
    RenderFragment<DataGridCellContext<TData>> IDataGridColumn<TData>.CellTemplate => null!;
    RenderFragment<DataGridHeaderContext<TData>> IDataGridColumn<TData>.HeaderTemplate => null!;
    string IDataGridColumn<TData>.CellClass => CellClass;
    string IDataGridColumn<TData>.HeaderClass => HeaderClass;
    bool IDataGridColumn<TData>.NoWrap => false;
    AggregateFunction IDataGridColumn<TData>.Aggregate => AggregateFunction.None;

    /// <inheritdoc />
    public object GetValue(TData item) => null!;

    /// <inheritdoc />
    public int Compare(TData x, TData y) => 0;

    /// <inheritdoc />
    public LambdaExpression GetSortExpression() => null!;

    /// <inheritdoc />
    public LambdaExpression GetFilterExpression() => null!;

    /// <inheritdoc />
    protected override void OnInitialized()
    {
        // Checked before registering so a column placed outside a grid fails on first render.
        if (ParentGrid == null)
        {
            throw new InvalidOperationException(
                "BbDataGridSelectColumn must be placed inside a BbDataGrid component.");
        }

        // OnInitialized runs once per instance, so re-renders never register twice.
        ParentGrid.RegisterColumn(this);
    }
}
