namespace TorbeMex.Components;

/// <summary>
/// How a dialog opened from code ended: cancelled, or confirmed with a value.
/// </summary>
public class DialogResult
{
    private DialogResult(bool cancelled, object? data)
    {
        Cancelled = cancelled;
        Data = data;
    }

    /// <summary>
    /// Gets whether the dialog was cancelled (Cancel, Escape, the backdrop or its close button).
    /// </summary>
    public bool Cancelled { get; }

    /// <summary>
    /// Gets the value the dialog was confirmed with: true for a confirm, the text for a prompt,
    /// whatever a component dialog gives; null when cancelled.
    /// </summary>
    public object? Data { get; }

    /// <summary>
    /// A confirmed result carrying <paramref name="data"/>.
    /// </summary>
    public static DialogResult Ok(object? data) => new(false, data);

    /// <summary>
    /// A cancelled result.
    /// </summary>
    public static DialogResult Cancel() => new(true, null);
}
