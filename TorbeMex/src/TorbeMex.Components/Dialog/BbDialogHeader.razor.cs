using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace TorbeMex.Components;

/// <summary>
/// Dialog header for title and description content.
/// </summary>
/// <remarks>
/// <para>
/// Typically contains BbDialogTitle and BbDialogDescription components.
/// Provides proper spacing and alignment for dialog header content.
/// </para>
/// <para>
/// Usage:
/// <code>
/// &lt;BbDialogHeader&gt;
///     &lt;BbDialogTitle&gt;Settings&lt;/BbDialogTitle&gt;
///     &lt;BbDialogDescription&gt;Configure your account settings&lt;/BbDialogDescription&gt;
/// &lt;/BbDialogHeader&gt;
/// </code>
/// </para>
/// </remarks>
public class BbDialogHeader : ComponentBase
{
    /// <summary>
    /// Gets or sets the content to render inside the header.
    /// </summary>
    /// <remarks>
    /// Typically contains BbDialogTitle and BbDialogDescription components.
    /// </remarks>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Gets or sets additional CSS classes to apply to the header.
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
    /// Gets the computed CSS class string for the header.
    /// </summary>
    private string CssClass => ClassNames.cn(
        "flex flex-col space-y-1.5 text-center sm:text-left",
        Class
    );

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The header is a plain div with no ARIA role; the title and description primitives inside
        // it supply the labelling.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", CssClass);
        // Attributes spread after class, so a class entry in AdditionalAttributes replaces the
        // computed CssClass.
        builder.AddMultipleAttributes(2, AdditionalAttributes);
        builder.AddContent(3, ChildContent);
        builder.CloseElement();
    }
}
