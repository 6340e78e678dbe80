using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using DialogPrimitives = TorbeMex.Primitives.Dialog;

namespace TorbeMex.Components;

/// <summary>
/// Dialog description wrapper with default styling.
/// </summary>
public class BbDialogDescription : ComponentBase
{
    /// <summary>
    /// Gets or sets the content to render.
    /// </summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Gets or sets additional CSS classes.
    /// </summary>
    [Parameter]
    public string? Class { get; set; }

    /// <summary>
    /// Gets or sets additional HTML attributes.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Caller Class is appended after the muted defaults, so a caller can restyle the description.
    /// </summary>
    private string CssClass => ClassNames.cn(
        "text-sm text-muted-foreground",
        Class
    );

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DialogPrimitives.BbDialogDescription>(0);
        builder.AddComponentParameter(1, "class", CssClass);
        builder.AddMultipleAttributes(2, AdditionalAttributes);
        // ChildContent is wrapped in a new fragment rather than passed directly, so a null
        // ChildContent still yields a valid fragment for the primitive.
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(content => content.AddContent(4, ChildContent)));
        builder.CloseComponent();
    }
}
