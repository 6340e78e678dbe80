namespace TorbeMex.Components;

/// <summary>
/// The screen edge a <see cref="BbDrawer"/> slides in from.
/// </summary>
public enum DrawerDirection
{
    /// <summary>From the top edge.</summary>
    Top,
    /// <summary>From the bottom edge.</summary>
    Bottom,
    /// <summary>From the left edge.</summary>
    Left,
    /// <summary>From the right edge.</summary>
    Right,
}
