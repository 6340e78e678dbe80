namespace TorbeMex.Primitives.DashboardGrid;

/// <summary>
/// A widget moved by dragging.
/// </summary>
public class WidgetDragEventArgs
{
    /// <summary>Gets the widget's id.</summary>
    public string WidgetId { get; init; } = string.Empty;

    /// <summary>Gets the position before the drag.</summary>
    public WidgetPosition OldPosition { get; init; } = null!;

    /// <summary>Gets the position after the drag.</summary>
    public WidgetPosition NewPosition { get; init; } = null!;
}

/// <summary>
/// A widget resized with a handle.
/// </summary>
public class WidgetResizeEventArgs
{
    /// <summary>Gets the widget's id.</summary>
    public string WidgetId { get; init; } = string.Empty;

    /// <summary>Gets the position before the resize.</summary>
    public WidgetPosition OldPosition { get; init; } = null!;

    /// <summary>Gets the position after the resize.</summary>
    public WidgetPosition NewPosition { get; init; } = null!;
}
