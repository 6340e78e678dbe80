namespace TorbeMex.Components;

using Microsoft.AspNetCore.Components;

/// <summary>
/// Drawer title component that renders as a heading.
/// </summary>
/// <remarks>
/// <para><strong>Usage:</strong></para>
/// <code>
/// &lt;BbDrawerHeader&gt;
///     &lt;BbDrawerTitle&gt;Edit Profile&lt;/BbDrawerTitle&gt;
/// &lt;/BbDrawerHeader&gt;
/// </code>
/// </remarks>
public class BbDrawerTitle : ComponentBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        // The heading is rendered through a fragment so the tag can be chosen at runtime from As.
        builder.AddContent(0, HeadingFragment);
    }

    /// <summary>
    /// Gets or sets additional CSS classes to be applied to the title element.
    /// </summary>
    [Parameter]
    public string? Class { get; set; }

    /// <summary>
    /// Gets or sets the child content of the title, typically text.
    /// </summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Gets or sets the HTML tag to use for rendering (e.g., "h1", "h2", "h3").
    /// Default is "h2".
    /// </summary>
    [Parameter]
    public string As { get; set; } = "h2";

    /// <summary>
    /// Gets or sets arbitrary attributes to be applied to the title element,
    /// such as id, data-* and aria-* attributes.
    /// </summary>
    /// <remarks>
    /// This parameter uses Blazor's CaptureUnmatchedValues feature to automatically collect
    /// any additional attributes that are not matched to component parameters and splat them
    /// onto the rendered title element.
    /// </remarks>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Caller classes come last so ClassNames.cn can let them override the base styles.
    /// </summary>
    private string CssClass => ClassNames.cn(
        "text-lg font-semibold leading-none tracking-tight",
        Class);

    private RenderFragment HeadingFragment => builder =>
    {
        // As is used as the element name without any check, so it must be a valid tag name; the
        // default is h2.
        builder.OpenElement(0, As);
        builder.AddAttribute(1, "class", CssClass);
        // Added after class, so an explicit "class" in AdditionalAttributes overrides the merged
        // classes.
        builder.AddMultipleAttributes(2, AdditionalAttributes);
        builder.AddContent(3, ChildContent);
        builder.CloseElement();
    };
}
