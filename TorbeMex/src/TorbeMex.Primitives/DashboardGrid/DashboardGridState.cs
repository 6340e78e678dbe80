namespace TorbeMex.Primitives.DashboardGrid;

/// <summary>
/// Responsive width band of a dashboard grid; each has its own layout.
/// </summary>
public enum DashboardBreakpoint
{
    /// <summary>Narrow screens.</summary>
    Small,

    /// <summary>Medium screens.</summary>
    Medium,

    /// <summary>Wide screens, the starting breakpoint.</summary>
    Large
}

/// <summary>
/// A widget's place on the grid: 1-based column and row lines and the spans.
/// </summary>
public record WidgetPosition(string WidgetId, int Column, int Row, int ColumnSpan, int RowSpan);

/// <summary>
/// Widget positions of one breakpoint.
/// </summary>
public class DashboardGridLayout
{
    private readonly List<WidgetPosition> _positions;

    internal DashboardGridLayout(IEnumerable<WidgetPosition> positions) => _positions = [.. positions];

    /// <summary>Gets the positions, in the order the widgets joined.</summary>
    public IReadOnlyList<WidgetPosition> Positions => _positions;

    internal void Set(WidgetPosition position)
    {
        var index = _positions.FindIndex(p => p.WidgetId == position.WidgetId);
        if (index >= 0)
        {
            _positions[index] = position;
        }
        else
        {
            _positions.Add(position);
        }
    }

    internal void Remove(string widgetId) => _positions.RemoveAll(p => p.WidgetId == widgetId);
}

/// <summary>
/// A dashboard's layouts per breakpoint. Keep one across renders (e.g. with <c>@bind-State</c>) to
/// keep the user's arrangement; <see cref="SetLayout"/> restores a saved one.
/// </summary>
public class DashboardGridState
{
    private readonly Dictionary<DashboardBreakpoint, DashboardGridLayout> _layouts = [];

    /// <summary>Gets a number raised whenever a layout is replaced from outside the grid.</summary>
    public int Version { get; private set; }

    /// <summary>Gets the breakpoint the grid currently shows.</summary>
    public DashboardBreakpoint ActiveBreakpoint { get; internal set; } = DashboardBreakpoint.Large;

    /// <summary>Gets the layout of the active breakpoint. A breakpoint's layout starts as a copy of the large one.</summary>
    public DashboardGridLayout GetActiveLayout() => GetLayout(ActiveBreakpoint);

    /// <summary>Replaces a breakpoint's layout, e.g. with a saved one; the grid picks it up on its next render.</summary>
    public void SetLayout(DashboardBreakpoint breakpoint, IEnumerable<WidgetPosition> positions)
    {
        _layouts[breakpoint] = new DashboardGridLayout(positions);
        Version++;
    }

    internal IEnumerable<DashboardGridLayout> Layouts => _layouts.Values;

    internal DashboardGridLayout GetLayout(DashboardBreakpoint breakpoint)
    {
        if (!_layouts.TryGetValue(breakpoint, out var layout))
        {
            var start = breakpoint == DashboardBreakpoint.Large ? [] : GetLayout(DashboardBreakpoint.Large).Positions;
            layout = _layouts[breakpoint] = new DashboardGridLayout(start);
        }
        return layout;
    }
}
