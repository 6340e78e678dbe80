namespace TorbeMex.Components;

/// <summary>
/// A dialog opened through <see cref="DialogService"/>, kept until it is resolved.
/// </summary>
public class DialogData
{
    /// <summary>
    /// Gets the dialog's id, unique among the open dialogs.
    /// </summary>
    public string Id { get; } = Guid.NewGuid().ToString("N");

    /// <summary>
    /// Gets the title shown in the dialog's header.
    /// </summary>
    public string? Title { get; init; }

    /// <summary>
    /// Gets the description shown under the title; null shows none.
    /// </summary>
    public string? Description { get; init; }

    /// <summary>
    /// Completed with the result the dialog is resolved with.
    /// </summary>
    internal TaskCompletionSource<DialogResult> Completion { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);
}

/// <summary>
/// A message with a single button that acknowledges it.
/// </summary>
public class AlertDialogData : DialogData
{
    /// <summary>
    /// Gets the alert's options.
    /// </summary>
    public AlertDialogOptions Options { get; init; } = new();
}

/// <summary>
/// A question answered with Confirm or Cancel.
/// </summary>
public class ConfirmDialogData : DialogData
{
    /// <summary>
    /// Gets the confirm dialog's options.
    /// </summary>
    public ConfirmDialogOptions Options { get; init; } = new();
}

/// <summary>
/// A request for one line of text.
/// </summary>
public class PromptDialogData : DialogData
{
    /// <summary>
    /// Gets the prompt's options.
    /// </summary>
    public PromptDialogOptions Options { get; init; } = new();
}

/// <summary>
/// A dialog hosting a component, which closes it through the cascaded <see cref="IDialogReference"/>.
/// </summary>
public class ComponentDialogData : DialogData, IDialogReference
{
    private readonly DialogService service;

    internal ComponentDialogData(DialogService service)
    {
        this.service = service;
    }

    /// <summary>
    /// Gets the type of the hosted component.
    /// </summary>
    public required Type ComponentType { get; init; }

    /// <summary>
    /// Gets the parameters set on the hosted component, by parameter name.
    /// </summary>
    public Dictionary<string, object?> Parameters { get; init; } = new();

    /// <summary>
    /// Gets the component dialog's options.
    /// </summary>
    public ComponentDialogOptions Options { get; init; } = new();

    /// <inheritdoc />
    public void Close(DialogResult result) => service.Resolve(Id, result);
}

/// <summary>
/// Handed to a component shown in a dialog (as a cascading parameter) so it can close the dialog.
/// </summary>
public interface IDialogReference
{
    /// <summary>
    /// Closes the dialog; the call that opened it returns <paramref name="result"/>.
    /// </summary>
    void Close(DialogResult result);
}

/// <summary>
/// Options of an alert dialog.
/// </summary>
public class AlertDialogOptions
{
    /// <summary>
    /// Gets or sets the button's text. Defaults to "OK".
    /// </summary>
    public string? ButtonText { get; set; } = "OK";
}

/// <summary>
/// Options of a confirm dialog.
/// </summary>
public class ConfirmDialogOptions
{
    /// <summary>
    /// Gets or sets the confirm button's text. Defaults to "Confirm".
    /// </summary>
    public string? ConfirmText { get; set; } = "Confirm";

    /// <summary>
    /// Gets or sets the cancel button's text. Defaults to "Cancel".
    /// </summary>
    public string? CancelText { get; set; } = "Cancel";

    /// <summary>
    /// Gets or sets whether the confirm button is styled as destructive.
    /// </summary>
    public bool Destructive { get; set; }
}

/// <summary>
/// Options of a prompt dialog.
/// </summary>
public class PromptDialogOptions
{
    /// <summary>
    /// Gets or sets the input's placeholder.
    /// </summary>
    public string? Placeholder { get; set; }

    /// <summary>
    /// Gets or sets the text the input starts with.
    /// </summary>
    public string? DefaultValue { get; set; }

    /// <summary>
    /// Gets or sets whether an empty or blank value is refused.
    /// </summary>
    public bool Required { get; set; }

    /// <summary>
    /// Gets or sets the longest value accepted; zero or less accepts any length.
    /// </summary>
    public int MaxLength { get; set; }

    /// <summary>
    /// Gets or sets the confirm button's text. Defaults to "OK".
    /// </summary>
    public string? ConfirmText { get; set; } = "OK";

    /// <summary>
    /// Gets or sets the cancel button's text. Defaults to "Cancel".
    /// </summary>
    public string? CancelText { get; set; } = "Cancel";
}

/// <summary>
/// Options of a component dialog.
/// </summary>
public class ComponentDialogOptions
{
    /// <summary>
    /// Gets or sets whether the dialog shows its close (X) button. Defaults to true.
    /// </summary>
    public bool ShowClose { get; set; } = true;

    /// <summary>
    /// Gets or sets whether Escape and the backdrop leave the dialog open.
    /// </summary>
    public bool PreventClose { get; set; }

    /// <summary>
    /// Gets or sets the dialog's width.
    /// </summary>
    public DialogSize Size { get; set; }
}

/// <summary>
/// Widths of a component dialog.
/// </summary>
public enum DialogSize
{
    /// <summary>The width of the other dialogs.</summary>
    Default,

    /// <summary>Narrower.</summary>
    Small,

    /// <summary>Wider.</summary>
    Large,

    /// <summary>Wider still.</summary>
    ExtraLarge,

    /// <summary>Nearly the viewport's width.</summary>
    Full,
}
