using Microsoft.AspNetCore.Components;

namespace TorbeMex.Components;

/// <summary>
/// Opens dialogs from code. <see cref="BbDialogProvider"/> renders the open dialogs, the last
/// opened on top; each opening call returns the result the dialog is resolved with.
/// </summary>
public class DialogService
{
    private readonly List<DialogData> dialogs = [];

    /// <summary>
    /// Gets the open dialogs, the topmost last.
    /// </summary>
    public IReadOnlyList<DialogData> Dialogs => dialogs;

    /// <summary>
    /// Raised when a dialog opens or closes.
    /// </summary>
    public event Action? OnChange;

    /// <summary>
    /// Shows a message with one button; the result is Ok(null) once it is pressed.
    /// </summary>
    public Task<DialogResult> AlertAsync(string title, string? description = null, AlertDialogOptions? options = null)
        => Show(new AlertDialogData { Title = title, Description = description, Options = options ?? new() });

    /// <summary>
    /// Asks a question; the result is Ok(true) on Confirm, cancelled otherwise.
    /// </summary>
    public Task<DialogResult> ConfirmAsync(string title, string? description = null, ConfirmDialogOptions? options = null)
        => Show(new ConfirmDialogData { Title = title, Description = description, Options = options ?? new() });

    /// <summary>
    /// Asks for a line of text; the result is Ok with the text, or cancelled.
    /// </summary>
    public Task<DialogResult> PromptAsync(string title, string? description = null, PromptDialogOptions? options = null)
        => Show(new PromptDialogData { Title = title, Description = description, Options = options ?? new() });

    /// <summary>
    /// Shows <typeparamref name="TComponent"/> with <paramref name="parameters"/>; the result is what
    /// the component closes the dialog with through its cascaded <see cref="IDialogReference"/>.
    /// </summary>
    public Task<DialogResult> ShowAsync<TComponent>(string title, Dictionary<string, object?>? parameters = null, string? description = null, ComponentDialogOptions? options = null)
        where TComponent : IComponent
        => Show(new ComponentDialogData(this)
        {
            Title = title,
            Description = description,
            ComponentType = typeof(TComponent),
            Parameters = parameters ?? new(),
            Options = options ?? new(),
        });

    /// <summary>
    /// Closes the dialog with <paramref name="id"/>, completing its opening call with
    /// <paramref name="result"/>. A dialog already closed is ignored.
    /// </summary>
    public void Resolve(string id, DialogResult result)
    {
        var dialog = dialogs.Find(d => d.Id == id);
        if (dialog == null)
        {
            return;
        }

        dialogs.Remove(dialog);
        OnChange?.Invoke();
        dialog.Completion.TrySetResult(result);
    }

    /// <summary>
    /// Closes every open dialog as cancelled.
    /// </summary>
    public void CancelAll()
    {
        var open = dialogs.ToList();
        dialogs.Clear();
        OnChange?.Invoke();
        foreach (var dialog in open)
        {
            dialog.Completion.TrySetResult(DialogResult.Cancel());
        }
    }

    private Task<DialogResult> Show(DialogData dialog)
    {
        dialogs.Add(dialog);
        OnChange?.Invoke();
        return dialog.Completion.Task;
    }
}
