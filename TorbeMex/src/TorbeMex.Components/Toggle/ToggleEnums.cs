namespace TorbeMex.Components;

/// <summary>
/// The look of a <see cref="BbToggle"/>.
/// </summary>
public enum ToggleVariant
{
    /// <summary>Transparent until hovered or pressed.</summary>
    Default,
    /// <summary>Bordered.</summary>
    Outline,
}

/// <summary>
/// The size of a <see cref="BbToggle"/>.
/// </summary>
public enum ToggleSize
{
    /// <summary>Compact height and padding.</summary>
    Small,
    /// <summary>Standard height and padding.</summary>
    Default,
    /// <summary>Tall height and wide padding.</summary>
    Large,
}
