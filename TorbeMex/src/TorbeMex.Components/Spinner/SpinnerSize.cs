namespace TorbeMex.Components;

/// <summary>
/// Size of a <see cref="BbSpinner"/>.
/// </summary>
public enum SpinnerSize
{
    /// <summary>24 px.</summary>
    Default,

    /// <summary>16 px, for inline use in lists.</summary>
    Small
}
