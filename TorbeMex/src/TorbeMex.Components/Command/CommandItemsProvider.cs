namespace TorbeMex.Components;

/// <summary>
/// Supplies one window of a virtualized command group's rows, filtered by the search text.
/// </summary>
public delegate ValueTask<CommandItemsProviderResult<TItem>> CommandItemsProvider<TItem>(CommandItemsProviderRequest request);

/// <summary>
/// The window of rows a <see cref="CommandItemsProvider{TItem}"/> is asked for.
/// </summary>
public class CommandItemsProviderRequest
{
    /// <summary>Gets the index of the first row wanted.</summary>
    public int StartIndex { get; init; }

    /// <summary>Gets the number of rows wanted.</summary>
    public int Count { get; init; }

    /// <summary>Gets the search text, or null when the search is blank.</summary>
    public string? SearchText { get; init; }

    /// <summary>Gets the token cancelled when the window is no longer needed.</summary>
    public CancellationToken CancellationToken { get; init; }
}

/// <summary>
/// The rows of one window and the total number of matching rows.
/// </summary>
public class CommandItemsProviderResult<TItem>(IEnumerable<TItem> items, int totalItemCount)
{
    /// <summary>Gets the rows of the window.</summary>
    public IEnumerable<TItem> Items { get; } = items;

    /// <summary>Gets the number of rows matching the search.</summary>
    public int TotalItemCount { get; } = totalItemCount;
}
