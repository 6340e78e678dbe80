namespace TorbeMex.Components;

/// <summary>
/// The look of a <see cref="BbAlert"/>.
/// </summary>
public enum AlertVariant
{
    /// <summary>Neutral, on the page background.</summary>
    Default,
    /// <summary>Destructive colour, for errors.</summary>
    Destructive,
    /// <summary>Warning colour, for something the user should heed.</summary>
    Warning,
    /// <summary>Success colour, for something that went well.</summary>
    Success,
}
