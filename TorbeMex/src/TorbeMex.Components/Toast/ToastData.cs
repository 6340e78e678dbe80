namespace TorbeMex.Components;

/// <summary>
/// One toast shown by <see cref="BbToastProvider"/>: its texts, look and lifetime.
/// </summary>
public class ToastData
{
    /// <summary>Gets the toast's id, used to dismiss it.</summary>
    public string Id { get; init; } = Guid.NewGuid().ToString("N");

    /// <summary>Gets the title, shown in bold.</summary>
    public string? Title { get; init; }

    /// <summary>Gets the description under the title.</summary>
    public string? Description { get; init; }

    /// <summary>Gets how long the toast stays, in milliseconds; zero or less keeps it until closed.</summary>
    public int Duration { get; init; } = 5000;

    /// <summary>Gets the corner the toast shows in; null puts it in the provider's container.</summary>
    public ToastPosition? Position { get; init; }

    /// <summary>Gets additional CSS classes for the toast.</summary>
    public string? Class { get; init; }

    /// <summary>Gets whether to show the countdown bar; null follows the provider.</summary>
    public bool? ShowCountdown { get; init; }

    /// <summary>Gets the text of the action button; the button shows only with <see cref="OnAction"/>.</summary>
    public string? ActionText { get; init; }

    /// <summary>Gets the handler of the action button, run before the toast is dismissed.</summary>
    public Action? OnAction { get; init; }

    /// <summary>Gets whether the toast has a close button.</summary>
    public bool ShowClose { get; init; } = true;

    /// <summary>Gets whether the toast shows its variant's icon.</summary>
    public bool ShowIcon { get; init; } = true;

    /// <summary>Gets the colour and icon of the toast.</summary>
    public ToastVariant Variant { get; init; }

    /// <summary>Gets the size of the toast.</summary>
    public ToastSize Size { get; init; }
}

/// <summary>
/// The corner or edge of the page a toast container sits at.
/// </summary>
public enum ToastPosition
{
    /// <summary>Top right corner.</summary>
    TopRight,
    /// <summary>Top left corner.</summary>
    TopLeft,
    /// <summary>Top edge, centred.</summary>
    TopCenter,
    /// <summary>Bottom right corner.</summary>
    BottomRight,
    /// <summary>Bottom left corner.</summary>
    BottomLeft,
    /// <summary>Bottom edge, centred.</summary>
    BottomCenter,
}

/// <summary>
/// The colour and icon of a toast.
/// </summary>
public enum ToastVariant
{
    /// <summary>Page colours, no icon.</summary>
    Default,
    /// <summary>Success colours and a check icon.</summary>
    Success,
    /// <summary>Information colours and an info icon.</summary>
    Info,
    /// <summary>Warning colours and a warning icon.</summary>
    Warning,
    /// <summary>Destructive colours and an error icon.</summary>
    Destructive,
}

/// <summary>
/// The size of a toast.
/// </summary>
public enum ToastSize
{
    /// <summary>Standard padding and text.</summary>
    Default,
    /// <summary>Smaller padding and text.</summary>
    Compact,
}
