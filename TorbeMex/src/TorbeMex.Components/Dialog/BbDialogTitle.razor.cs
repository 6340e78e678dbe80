using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using DialogPrimitives = TorbeMex.Primitives.Dialog;

namespace TorbeMex.Components;

/// <summary>
/// Dialog title wrapper with default styling.
/// Uses h2 by default.
/// </summary>
public class BbDialogTitle : ComponentBase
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
    /// Gets or sets the HTML element to render. Defaults to "h2".
    /// </summary>
    [Parameter]
    public string As { get; set; } = "h2";

    /// <summary>
    /// Caller Class is appended after the default title styling, so a caller can override it.
    /// </summary>
    private string CssClass => ClassNames.cn(
        "text-lg font-semibold leading-none tracking-tight",
        Class
    );

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DialogPrimitives.BbDialogTitle>(0);
        // As sets the rendered tag, h2 by default; pick a heading level that fits the surrounding
        // page outline.
        builder.AddComponentParameter(1, "As", As);
        builder.AddComponentParameter(2, "class", CssClass);
        builder.AddMultipleAttributes(3, AdditionalAttributes);
        // Wrapped in a new fragment rather than passed directly, so a null ChildContent still
        // yields a valid fragment.
        builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(content => content.AddContent(5, ChildContent)));
        builder.CloseComponent();
    }
}
