namespace TorbeMex.Components;

/// <summary>
/// Background texture of a <see cref="BbDashboardGrid"/> in edit mode.
/// </summary>
public enum DashboardBackground
{
    /// <summary>No texture.</summary>
    None,

    /// <summary>A guide grid showing the cells.</summary>
    Grid
}
