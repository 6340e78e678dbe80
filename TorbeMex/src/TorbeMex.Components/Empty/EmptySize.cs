namespace TorbeMex.Components;

/// <summary>
/// The size of a <see cref="BbEmpty"/> state.
/// </summary>
public enum EmptySize
{
    /// <summary>Less padding and a smaller icon and title.</summary>
    Small,
    /// <summary>Standard padding, icon and title.</summary>
    Default,
    /// <summary>More padding and a larger icon and title.</summary>
    Large,
}
