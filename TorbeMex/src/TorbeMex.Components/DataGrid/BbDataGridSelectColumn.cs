using Microsoft.AspNetCore.Components;
using TorbeMex.Primitives.DataGrid;

namespace TorbeMex.Components;

// The parameters of the select column; the grid renders its checkboxes.
public partial class BbDataGridSelectColumn<TData>
{
    /// <summary>Gets or sets the column's CSS width.</summary>
    [Parameter]
    public string Width { get; set; } = "40px";

    /// <summary>Gets or sets the side the column sticks to.</summary>
    [Parameter]
    public ColumnPinning Pinned { get; set; }

    /// <summary>Gets or sets extra CSS classes of the cells.</summary>
    [Parameter]
    public string CellClass { get; set; } = string.Empty;

    /// <summary>Gets or sets extra CSS classes of the header cell.</summary>
    [Parameter]
    public string HeaderClass { get; set; } = string.Empty;

    /// <summary>Gets the grid the column registers with.</summary>
    [CascadingParameter]
    public BbDataGrid<TData>? ParentGrid { get; set; }
}
