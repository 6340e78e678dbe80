using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace TorbeMex.Primitives.Dialog;

/// <summary>
/// Root of a dialog: holds its open state (controlled through <see cref="Open"/> or uncontrolled
/// from <see cref="DefaultOpen"/>) and cascades itself to the trigger, content, title,
/// description and close parts. It renders no element of its own.
/// </summary>
public class BbDialog : ComponentBase
{
    private readonly string id = Guid.NewGuid().ToString("N");
    private bool internalOpen;

    /// <summary>
    /// Gets or sets the dialog's parts.
    /// </summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Gets or sets the controlled open state; null leaves the state to the dialog.
    /// </summary>
    [Parameter]
    public bool? Open { get; set; }

    /// <summary>
    /// Gets or sets the callback raised with the requested open state (for @bind-Open).
    /// </summary>
    [Parameter]
    public EventCallback<bool> OpenChanged { get; set; }

    /// <summary>
    /// Gets or sets the open state an uncontrolled dialog starts with.
    /// </summary>
    [Parameter]
    public bool DefaultOpen { get; set; }

    /// <summary>
    /// Gets or sets the callback raised whenever the dialog opens or closes.
    /// </summary>
    [Parameter]
    public EventCallback<bool> OnOpenChange { get; set; }

    /// <summary>
    /// Gets or sets whether the dialog is modal: an overlay, focus kept inside, body scroll locked.
    /// Defaults to true.
    /// </summary>
    [Parameter]
    public bool Modal { get; set; } = true;

    /// <summary>
    /// Gets or sets attributes passed by wrappers; the root has no element to put them on.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    internal bool IsOpen => Open ?? internalOpen;

    internal string ContentId => $"bb-dialog-{id}";

    internal string TitleId => $"bb-dialog-{id}-title";

    internal string DescriptionId => $"bb-dialog-{id}-desc";

    internal async Task SetOpen(bool open)
    {
        if (open == IsOpen)
        {
            return;
        }

        if (Open is null)
        {
            internalOpen = open;
            // Called from the parts' events, so this component re-renders itself.
            StateHasChanged();
        }

        await OpenChanged.InvokeAsync(open);
        await OnOpenChange.InvokeAsync(open);
    }

    /// <inheritdoc />
    protected override void OnInitialized()
    {
        internalOpen = DefaultOpen;
    }

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Not fixed: every render of the root tells the parts to render again with the new state.
        builder.OpenComponent<CascadingValue<BbDialog>>(0);
        builder.AddComponentParameter(1, "Value", this);
        builder.AddComponentParameter(2, "ChildContent", ChildContent);
        builder.CloseComponent();
    }
}
