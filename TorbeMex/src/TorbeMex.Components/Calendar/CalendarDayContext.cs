namespace TorbeMex.Components;

/// <summary>
/// What a <see cref="BbCalendar"/> day template is given about the day it renders.
/// </summary>
public class CalendarDayContext
{
    /// <summary>Gets or sets the day.</summary>
    public DateTime Date { get; set; }

    /// <summary>Gets or sets whether the day is the selected date.</summary>
    public bool IsSelected { get; set; }

    /// <summary>Gets or sets whether the day cannot be selected.</summary>
    public bool IsDisabled { get; set; }

    /// <summary>Gets or sets whether the day belongs to the previous or next month.</summary>
    public bool IsOutsideMonth { get; set; }

    /// <summary>Gets or sets whether the day is today.</summary>
    public bool IsToday { get; set; }
}

/// <summary>
/// The selection mode of a <see cref="BbCalendar"/>.
/// </summary>
public enum CalendarMode
{
    /// <summary>One date is selected.</summary>
    Single,
}
