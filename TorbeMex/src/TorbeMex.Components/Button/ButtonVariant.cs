namespace TorbeMex.Components;

/// <summary>
/// The look of a <see cref="BbButton"/>.
/// </summary>
public enum ButtonVariant
{
    /// <summary>Solid primary colour.</summary>
    Default,
    /// <summary>Solid destructive colour, for actions that delete or cannot be undone.</summary>
    Destructive,
    /// <summary>Bordered, on the page background.</summary>
    Outline,
    /// <summary>No border or background until hovered.</summary>
    Ghost,
}

/// <summary>
/// The size of a <see cref="BbButton"/>.
/// </summary>
public enum ButtonSize
{
    /// <summary>Standard height and padding.</summary>
    Default,
    /// <summary>Compact height and padding.</summary>
    Small,
    /// <summary>A square button holding only an icon.</summary>
    Icon,
}
