namespace TorbeMex.Components;

/// <summary>
/// Holds the toasts shown by <see cref="BbToastProvider"/>; inject it to show a toast from code.
/// </summary>
public class ToastService
{
    /// <summary>
    /// Gets the toasts shown, oldest first. Each change replaces the list, so a reader never sees
    /// it change while enumerating.
    /// </summary>
    public IReadOnlyList<ToastData> Toasts { get; private set; } = [];

    /// <summary>
    /// Gets or sets the position of the provider's main container; null keeps the provider's own.
    /// </summary>
    public ToastPosition? Position { get; set; }

    /// <summary>
    /// Raised when a toast is shown or dismissed.
    /// </summary>
    public event Action? OnChange;

    /// <summary>
    /// Shows a toast and returns its id.
    /// </summary>
    public string Show(ToastData toast)
    {
        Toasts = [.. Toasts, toast];
        OnChange?.Invoke();
        return toast.Id;
    }

    /// <summary>
    /// Removes the toast with the given id; an unknown id does nothing.
    /// </summary>
    public void Dismiss(string id)
    {
        var rest = Toasts.Where(t => t.Id != id).ToList();
        if (rest.Count == Toasts.Count)
            return;
        Toasts = rest;
        OnChange?.Invoke();
    }
}
