namespace TorbeMex.Components;

/// <summary>
/// What a <see cref="BbSelectValue"/> shows, whatever the type of its select's values.
/// </summary>
internal interface ISelectDisplay
{
    /// <summary>
    /// Gets the text of the selected item, or null when no item holds the select's value.
    /// </summary>
    string? SelectedText { get; }

    /// <summary>
    /// Gets the text shown while nothing is selected.
    /// </summary>
    string? Placeholder { get; }
}
