using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace TorbeMex.Components;

/// <summary>
/// Dialog footer for action buttons with responsive layout.
/// On mobile: stacked buttons, on desktop: horizontal with right alignment.
/// </summary>
public class BbDialogFooter : ComponentBase
{
    /// <summary>
    /// Gets or sets the content to render inside the footer.
    /// </summary>
    /// <remarks>
    /// Typically contains dialog action buttons.
    /// </remarks>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Gets or sets additional CSS classes to apply to the footer.
    /// </summary>
    [Parameter]
    public string? Class { get; set; }

    /// <summary>
    /// Gets or sets additional HTML attributes.
    /// </summary>
    /// <remarks>
    /// Supports custom attributes like data-testid and aria-label.
    /// </remarks>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Gets the computed CSS class string for the footer.
    /// </summary>
    private string CssClass => ClassNames.cn(
        "flex flex-col-reverse sm:flex-row sm:justify-end sm:space-x-2",
        Class
    );

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // This is a plain div, not a primitive, so the footer takes part in no dialog state or
        // ARIA wiring.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", CssClass);
        // Attributes spread after class, so a class entry in AdditionalAttributes replaces the
        // computed CssClass.
        builder.AddMultipleAttributes(2, AdditionalAttributes);
        // On narrow screens flex-col-reverse puts the last child on top, so the primary action
        // placed last in markup appears first when stacked.
        builder.AddContent(3, ChildContent);
        builder.CloseElement();
    }
}
