namespace TorbeMex.Primitives;

/// <summary>
/// The page position of a paged list, shared by the pagination controls.
/// </summary>
public class PaginationState
{
    /// <summary>
    /// Gets or sets the current page, counted from 1.
    /// </summary>
    public int CurrentPage { get; set; } = 1;

    /// <summary>
    /// Gets or sets the number of items on a page.
    /// </summary>
    public int PageSize { get; set; } = 10;

    /// <summary>
    /// Gets or sets the number of items in the whole list.
    /// </summary>
    public int TotalItems { get; set; }

    /// <summary>
    /// Gets the number of pages; an empty list still has one page.
    /// </summary>
    public int TotalPages => Math.Max(1, (TotalItems + PageSize - 1) / PageSize);

    /// <summary>
    /// Gets whether a page follows the current one.
    /// </summary>
    public bool CanGoNext => CurrentPage < TotalPages;

    /// <summary>
    /// Gets whether a page comes before the current one.
    /// </summary>
    public bool CanGoPrevious => CurrentPage > 1;

    /// <summary>
    /// Moves to the next page, unless the current page is the last.
    /// </summary>
    public void NextPage()
    {
        if (CanGoNext)
            CurrentPage++;
    }

    /// <summary>
    /// Moves to the previous page, unless the current page is the first.
    /// </summary>
    public void PreviousPage()
    {
        if (CanGoPrevious)
            CurrentPage--;
    }
}
