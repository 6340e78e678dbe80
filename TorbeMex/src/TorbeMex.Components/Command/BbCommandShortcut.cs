/*
 * Renders its child content in a span styled as a right-aligned, muted shortcut hint, merging the
 * caller's Class into the default classes. It holds no state and uses no context.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace TorbeMex.Components;

/// <summary>
/// A keyboard shortcut indicator for command items.
/// </summary>
public class BbCommandShortcut : ComponentBase
{
    [Parameter]
    public string? Class { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    [Parameter]
    public RenderFragment ChildContent { get; set; } = null!;

    private string CssClass => ClassNames.cn(
        "ml-auto text-xs tracking-widest text-muted-foreground",
        Class
     );

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", CssClass);
        // Added after the class attribute, so a class entry among the unmatched attributes
        // replaces the merged CssClass instead of joining it.
        builder.AddMultipleAttributes(2, AdditionalAttributes);
        builder.AddContent(3, ChildContent);
        builder.CloseElement();
    }
}
