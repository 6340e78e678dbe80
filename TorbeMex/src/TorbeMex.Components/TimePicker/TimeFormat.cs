namespace TorbeMex.Components;

/// <summary>
/// The clock a <see cref="BbTimePicker"/> shows.
/// </summary>
public enum TimeFormat
{
    /// <summary>Hours 1 to 12 with AM/PM.</summary>
    Hour12,
    /// <summary>Hours 0 to 23.</summary>
    Hour24,
}
