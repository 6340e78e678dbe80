/*
 * Renders one slide and keeps the parent carousel's ItemCount in step with its own lifetime,
 * counting itself in on initialization and out on disposal.
 */
using TorbeMex.Primitives;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace TorbeMex.Components;

public class BbCarouselItem : ComponentBase, IDisposable
{
    [CascadingParameter]
    public BbCarousel? Context { get; set; }

    [Parameter]
    public string? Class { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    protected override void OnInitialized()
    {
        // Registration triggers a parent re-render, so the buttons recompute CanGoNext once each
        // slide has been counted.
        Context?.RegisterItem();
    }

    public void Dispose()
    {
        Context?.UnregisterItem();
    }

    private string CssClass => ClassNames.cn(
        "min-w-0 shrink-0 grow-0 basis-full",
        Context?.Orientation == CarouselOrientation.Horizontal ? "pl-4" : "pt-4",
        Class
    );

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "role", "group");
        builder.AddAttribute(2, "aria-roledescription", "slide");
        builder.AddAttribute(3, "class", CssClass);
        builder.AddMultipleAttributes(4, AdditionalAttributes);
        builder.AddContent(5, ChildContent);
        builder.CloseElement();
    }
}
