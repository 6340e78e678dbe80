namespace TorbeMex.Components;

/// <summary>
/// The direction a <see cref="BbCarousel"/> slides in.
/// </summary>
public enum CarouselOrientation
{
    /// <summary>Slides move left and right.</summary>
    Horizontal,
    /// <summary>Slides move up and down.</summary>
    Vertical,
}
