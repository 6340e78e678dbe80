namespace TorbeMex.Components;

/// <summary>
/// What a <see cref="CommandContext"/> needs from a virtualized group to move keyboard focus
/// through its rows and select them.
/// </summary>
public interface IVirtualizedGroupHandler
{
    /// <summary>Gets the number of rows that match the current query.</summary>
    int VisibleItemCount { get; }

    /// <summary>Gets or sets the focused row, -1 for none.</summary>
    int FocusedIndex { get; set; }

    /// <summary>Re-renders the group.</summary>
    void NotifyStateChanged();

    /// <summary>Selects the focused row.</summary>
    Task SelectFocusedItemAsync();

    /// <summary>Focuses a row and scrolls it into view.</summary>
    Task ScrollToIndexAsync(int index);
}
