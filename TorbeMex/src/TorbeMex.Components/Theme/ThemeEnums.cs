namespace TorbeMex.Components;

/// <summary>
/// The primary colour of the theme; <see cref="Default"/> keeps the base palette's own primary.
/// </summary>
public enum PrimaryColor
{
    /// <summary>The base palette's own primary.</summary>
    Default,
    /// <summary>Red.</summary>
    Red,
    /// <summary>Rose.</summary>
    Rose,
    /// <summary>Orange.</summary>
    Orange,
    /// <summary>Amber.</summary>
    Amber,
    /// <summary>Yellow.</summary>
    Yellow,
    /// <summary>Lime.</summary>
    Lime,
    /// <summary>Green.</summary>
    Green,
    /// <summary>Emerald.</summary>
    Emerald,
    /// <summary>Teal.</summary>
    Teal,
    /// <summary>Cyan.</summary>
    Cyan,
    /// <summary>Sky.</summary>
    Sky,
    /// <summary>Blue.</summary>
    Blue,
    /// <summary>Indigo.</summary>
    Indigo,
    /// <summary>Violet.</summary>
    Violet,
    /// <summary>Purple.</summary>
    Purple,
    /// <summary>Fuchsia.</summary>
    Fuchsia,
    /// <summary>Pink.</summary>
    Pink,
}

/// <summary>
/// The gray palette of the theme.
/// </summary>
public enum BaseColor
{
    /// <summary>Zinc.</summary>
    Zinc,
    /// <summary>Slate.</summary>
    Slate,
    /// <summary>Stone.</summary>
    Stone,
    /// <summary>Gray.</summary>
    Gray,
    /// <summary>Neutral.</summary>
    Neutral,
}

/// <summary>
/// How <see cref="BbThemeSwitcher"/> lays out its colour choices.
/// </summary>
public enum ThemeSwitcherColorLayout
{
    /// <summary>Separate base and primary colour pickers.</summary>
    Grouped = 0,
    /// <summary>One palette: grays set the base, colour families the primary.</summary>
    Combined,
}
