using TorbeMex.Primitives;

namespace TorbeMex.Components;

/// <summary>
/// Cascaded to the pagination controls (<see cref="BbPaginationNext"/>, <see cref="BbPaginationPrevious"/>,
/// <see cref="BbPaginationPageDisplay"/>, <see cref="BbPaginationPageSizeSelector"/>), which share its
/// state and report changes through its callbacks.
/// </summary>
public class PaginationContext
{
    /// <summary>Gets the shared page position.</summary>
    public PaginationState? State { get; init; }

    /// <summary>Gets the handler run with the new page after a control changed it.</summary>
    public Func<int, Task>? OnPageChanged { get; init; }

    /// <summary>Gets the handler run with the new page size after the selector changed it.</summary>
    public Func<int, Task>? OnPageSizeChanged { get; init; }

    /// <summary>Gets the page sizes the selector offers.</summary>
    public int[]? PageSizes { get; init; }
}

/// <summary>
/// The size of a <see cref="BbPaginationLink"/>.
/// </summary>
public enum PaginationLinkSize
{
    /// <summary>Standard height and padding, for a label.</summary>
    Default,
    /// <summary>A square holding only an icon.</summary>
    Icon,
}
