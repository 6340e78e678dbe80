using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace TorbeMex.Components;

/// <summary>
/// BbEmpty is used when there's no data to display, such as empty states, error pages, or 404 pages.
/// </summary>
public class BbEmpty : ComponentBase
{
    /// <summary>
    /// Gets or sets the title text.
    /// </summary>
    [Parameter]
    public string? Title { get; set; }

    /// <summary>
    /// Gets or sets the description text.
    /// </summary>
    [Parameter]
    public string? Description { get; set; }

    /// <summary>
    /// Gets or sets the icon content.
    /// </summary>
    [Parameter]
    public RenderFragment? Icon { get; set; }

    /// <summary>
    /// Gets or sets the child content for action buttons.
    /// </summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Gets or sets the empty size variant.
    /// </summary>
    [Parameter]
    public EmptySize Size { get; set; } = EmptySize.Default;

    /// <summary>
    /// Gets or sets the additional CSS classes.
    /// </summary>
    [Parameter]
    public string? Class { get; set; }

    /// <summary>
    /// Gets additional attributes to apply to the empty container.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Unknown enum values, such as a cast integer, fall back to the Default sizing in all three
    /// size maps.
    /// </summary>
    private string SizeClasses => Size switch
    {
        EmptySize.Small => "py-6",
        EmptySize.Default => "py-12",
        EmptySize.Large => "py-20",
        _ => "py-12"
    };

    private string IconSizeClasses => Size switch
    {
        EmptySize.Small => "h-8 w-8",
        EmptySize.Default => "h-12 w-12",
        EmptySize.Large => "h-16 w-16",
        _ => "h-12 w-12"
    };

    private string TitleSizeClasses => Size switch
    {
        EmptySize.Small => "text-sm",
        EmptySize.Default => "text-lg",
        EmptySize.Large => "text-xl",
        _ => "text-lg"
    };

    /// <summary>
    /// Class goes last so that ClassNames.cn lets caller classes win over conflicting defaults, for
    /// example a caller "py-4" replacing the size padding "py-12".
    /// </summary>
    private string CssClass => ClassNames.cn(
        "flex flex-col items-center justify-center text-center",
        SizeClasses,
        Class
    );

    /// <summary>
    /// The svg selectors stretch an svg icon to fill its container, so the icon size follows
    /// IconSizeClasses: 32px square when small, 48px by default and 64px when large.
    /// </summary>
    private string IconContainerClass => ClassNames.cn(
        "text-muted-foreground mb-4",
        IconSizeClasses,
        "[&>svg]:h-full [&>svg]:w-full"
    );

    private string TitleClass => ClassNames.cn(
        "font-semibold text-foreground",
        TitleSizeClasses
    );

    private string DescriptionClass => "text-sm text-muted-foreground mt-1 max-w-sm";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed constants, one per source position, so the diffing can match
        // elements across renders even when optional branches are skipped.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", CssClass);
        // Attributes are spliced in after class, so a "class" entry in AdditionalAttributes
        // overrides CssClass; use the Class parameter to extend the classes instead.
        builder.AddMultipleAttributes(2, AdditionalAttributes);

        if (Icon is not null)
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", IconContainerClass);
            builder.AddContent(5, Icon);
            builder.CloseElement();
        }

        // Null and empty strings both skip the element, so an empty title leaves no blank h3
        // behind.
        if (!string.IsNullOrEmpty(Title))
        {
            builder.OpenElement(6, "h3");
            builder.AddAttribute(7, "class", TitleClass);
            builder.AddContent(8, Title);
            builder.CloseElement();
        }

        if (!string.IsNullOrEmpty(Description))
        {
            builder.OpenElement(9, "p");
            builder.AddAttribute(10, "class", DescriptionClass);
            builder.AddContent(11, Description);
            builder.CloseElement();
        }

        if (ChildContent is not null)
        {
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "mt-4");
            builder.AddContent(14, ChildContent);
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
