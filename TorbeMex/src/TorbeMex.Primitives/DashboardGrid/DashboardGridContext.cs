namespace TorbeMex.Primitives.DashboardGrid;

/// <summary>
/// Cascaded by <see cref="BbDashboardGrid"/> to its widgets: the grid settings and the state the
/// widgets read and write their positions in.
/// </summary>
public class DashboardGridContext
{
    /// <summary>Creates a context with a state of its own.</summary>
    public DashboardGridContext() : this(new DashboardGridState())
    {
    }

    /// <summary>Creates a context over a caller's state.</summary>
    public DashboardGridContext(DashboardGridState state) => State = state;

    /// <summary>Gets the state holding the positions.</summary>
    public DashboardGridState State { get; }

    /// <summary>Gets or sets the number of columns.</summary>
    public int Columns { get; set; }

    /// <summary>Gets or sets the row height in pixels.</summary>
    public int RowHeight { get; set; }

    /// <summary>Gets or sets the gap between cells in pixels.</summary>
    public int Gap { get; set; }

    /// <summary>Gets or sets whether widgets may be dragged.</summary>
    public bool AllowDrag { get; set; }

    /// <summary>Gets or sets whether widgets may be resized.</summary>
    public bool AllowResize { get; set; }

    /// <summary>Gets or sets whether the grid is in edit mode.</summary>
    public bool Editable { get; set; }

    /// <summary>Gets or sets whether widgets are moved up into free space after changes.</summary>
    public bool Compact { get; set; }

    /// <summary>Raised by <see cref="Notify"/> after positions changed.</summary>
    public event Action? OnStateChanged;

    /// <summary>Gets a widget's position in the active layout, or null if it has none.</summary>
    public WidgetPosition? GetWidgetPosition(string widgetId) =>
        State.GetActiveLayout().Positions.FirstOrDefault(p => p.WidgetId == widgetId);

    /// <summary>Sets a widget's position in the active layout without raising <see cref="OnStateChanged"/>.</summary>
    public void UpdateWidgetPositionSilent(string widgetId, int column, int row, int columnSpan, int rowSpan) =>
        State.GetActiveLayout().Set(new WidgetPosition(widgetId, column, row, columnSpan, rowSpan));

    /// <summary>Raises <see cref="OnStateChanged"/>.</summary>
    public void Notify() => OnStateChanged?.Invoke();

    /// <summary>Switches the active layout and notifies.</summary>
    public void SetActiveBreakpoint(DashboardBreakpoint breakpoint)
    {
        State.ActiveBreakpoint = breakpoint;
        Notify();
    }

    /// <summary>Adds a widget at its declared place to each layout that does not place it yet (a kept or restored layout wins), and notifies.</summary>
    internal void RegisterWidget(WidgetPosition position)
    {
        State.GetActiveLayout();
        foreach (var layout in State.Layouts.Where(l => l.Positions.All(p => p.WidgetId != position.WidgetId)))
        {
            layout.Set(position);
        }
        Notify();
    }

    /// <summary>Removes a widget from every layout and notifies.</summary>
    internal void UnregisterWidget(string widgetId)
    {
        foreach (var layout in State.Layouts)
        {
            layout.Remove(widgetId);
        }
        Notify();
    }
}
