using Microsoft.AspNetCore.Components;

namespace TorbeMex.Components;

/// <summary>
/// A node of a dock tree: a split of further nodes or a group of tabs.
/// </summary>
public abstract class DockNode
{
    /// <summary>Gets the node's id, unique within the tree.</summary>
    public string Id { get; init; } = Guid.NewGuid().ToString("N");
}

/// <summary>
/// Direction a dock split lays out its children.
/// </summary>
public enum DockOrientation
{
    /// <summary>Side by side.</summary>
    Horizontal,

    /// <summary>One above the other.</summary>
    Vertical
}

/// <summary>
/// Children laid out side by side or stacked, with resizable borders between them.
/// </summary>
public class DockSplitNode : DockNode
{
    /// <summary>Gets the layout direction.</summary>
    public DockOrientation Orientation { get; init; }

    /// <summary>Gets the children.</summary>
    public IReadOnlyList<DockNode> Children { get; init; } = [];

    /// <summary>Gets the children's starting sizes in percent; missing ones share equally.</summary>
    public IReadOnlyList<double> Sizes { get; init; } = [];

    /// <summary>Gets the child ids joined, which changes whenever a child is added, removed or moved.</summary>
    public string Signature => string.Join(",", Children.Select(c => c.Id));
}

/// <summary>
/// Tabs sharing one area, one shown at a time.
/// </summary>
public class DockTabGroupNode : DockNode
{
    /// <summary>Gets the tabs.</summary>
    public IReadOnlyList<DockTab> Tabs { get; init; } = [];

    /// <summary>Gets or sets the id of the shown tab; the first tab is shown when it matches none.</summary>
    public string? ActiveTabId { get; set; }
}

/// <summary>
/// A tab of a <see cref="DockTabGroupNode"/>: its title and content.
/// </summary>
public record DockTab(string Id, string Title, RenderFragment Content);
