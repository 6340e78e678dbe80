/*
 * Renders one menu item by wrapping the primitive item and forwarding the click callback and the
 * Disabled flag. Its class list is built from Disabled, Inset and the caller's Class. The child
 * content gets an optional fixed-size span for the icon, placed ahead of the text.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace TorbeMex.Components;

public class BbContextMenuItem : ComponentBase
{
    [Parameter]
    public string? Class { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    ///     Icon to render before the content (usually a Lucide icon component)
    /// </summary>
    [Parameter]
    public RenderFragment? Icon { get; set; }

    [Parameter]
    public bool Disabled { get; set; }

    // Mapped from shadcn ContextMenuItem inset prop -> padding-left: 2rem
    [Parameter] public bool Inset { get; set; }

    [Parameter]
    public EventCallback OnClick { get; set; }

    /// <summary>
    /// Conditional entries become null when their flag is false; for example, Disabled=true with
    /// Inset=false gives the two base strings, "pointer-events-none opacity-50", null, then Class.
    /// </summary>
    private string CssClass => ClassNames.cn(
        "relative flex cursor-default select-none items-center rounded-sm px-2 py-1.5 text-sm outline-none",
        "hover:bg-accent hover:text-accent-foreground focus:bg-accent focus:text-accent-foreground",
        Disabled ? "pointer-events-none opacity-50" : null,
        Inset ? "pl-8" : null,
        Class
    );

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Primitives.ContextMenu.BbContextMenuItem>(0);
        builder.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create(this, OnClick));
        // Disabled goes both to the primitive and into the class list, where pointer-events-none
        // also stops mouse events in the browser.
        builder.AddComponentParameter(2, "Disabled", Disabled);
        builder.AddComponentParameter(3, "class", CssClass);
        builder.AddMultipleAttributes(4, AdditionalAttributes);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(childBuilder =>
        {
            // Optional icon span to mirror shadcn's [&>svg] handling
            if (Icon is not null)
            {
                // Fixed sequence numbers 6 to 8 for the icon span and 9 for the content keep
                // Blazor's diffing stable when Icon switches between null and a value.
                childBuilder.OpenElement(6, "span");
                childBuilder.AddAttribute(7, "class", "mr-2 h-4 w-4 shrink-0 [&>svg]:h-4 [&>svg]:w-4");
                childBuilder.AddContent(8, Icon);
                childBuilder.CloseElement();
            }

            childBuilder.AddContent(9, ChildContent);
        }));
        builder.CloseComponent();
    }
}
