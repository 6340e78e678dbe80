namespace TorbeMex.Components;

/// <summary>
/// Direction a <see cref="BbResizablePanelGroup"/> lays out its panels.
/// </summary>
public enum ResizableDirection
{
    /// <summary>Side by side; handles drag left and right.</summary>
    Horizontal,

    /// <summary>Stacked; handles drag up and down.</summary>
    Vertical
}
