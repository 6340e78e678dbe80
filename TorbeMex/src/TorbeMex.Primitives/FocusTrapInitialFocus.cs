namespace TorbeMex.Primitives;

/// <summary>
/// Where focus goes when a focus trap starts.
/// </summary>
public enum FocusTrapInitialFocus
{
    /// <summary>The first focusable element inside the container, or the container itself.</summary>
    FirstFocusable,

    /// <summary>The last focusable element inside the container.</summary>
    LastFocusable,

    /// <summary>The element given with the trap.</summary>
    Element,

    /// <summary>Focus is not moved.</summary>
    None,
}
