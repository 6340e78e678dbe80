namespace TorbeMex.Primitives;

/// <summary>
/// The side of its trigger a popover's content is placed on.
/// </summary>
public enum PopoverSide
{
    /// <summary>Above the trigger.</summary>
    Top,
    /// <summary>Right of the trigger.</summary>
    Right,
    /// <summary>Below the trigger.</summary>
    Bottom,
    /// <summary>Left of the trigger.</summary>
    Left,
}

/// <summary>
/// How a popover's content lines up with its trigger along the chosen side.
/// </summary>
public enum PopoverAlign
{
    /// <summary>Start edges line up.</summary>
    Start,
    /// <summary>Centres line up.</summary>
    Center,
    /// <summary>End edges line up.</summary>
    End,
}

/// <summary>
/// The CSS positioning a popover's content uses.
/// </summary>
public enum PositioningStrategy
{
    /// <summary>Positioned against the nearest positioned ancestor.</summary>
    Absolute,
    /// <summary>Positioned against the viewport.</summary>
    Fixed,
}
