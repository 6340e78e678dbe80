/*
 * Holds the shared slide state for a carousel and cascades itself to the content, item and button
 * components beneath it. Items call RegisterItem when they initialize and UnregisterItem when they
 * are disposed, so ItemCount follows the number of live slides. Buttons call Previous and Next,
 * which go through GoTo to clamp or wrap the index. Each change calls StateHasChanged so the
 * cascaded children re-render with the new index, count and CanGo flags.
 */
using TorbeMex.Primitives;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace TorbeMex.Components;

public class BbCarousel : ComponentBase
{
    [Parameter]
    public string? Class { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public CarouselOrientation Orientation { get; set; } = CarouselOrientation.Horizontal;

    [Parameter]
    public bool Loop { get; set; }

    internal int CurrentIndex { get; private set; }

    internal int ItemCount { get; private set; }

    internal void RegisterItem()
    {
        ItemCount++;
        StateHasChanged();
    }

    internal void UnregisterItem()
    {
        ItemCount--;
        // Pulls the index back onto the last remaining slide. For example, with 3 slides and index
        // 2, removing one leaves ItemCount 2 and index 1.
        if (CurrentIndex >= ItemCount && ItemCount > 0)
        {
            CurrentIndex = ItemCount - 1;
        }
        StateHasChanged();
    }

    internal void GoTo(int index)
    {
        // Out-of-range targets wrap when Loop is set and clamp otherwise. With 5 slides, -1
        // becomes 4 (Loop) or 0, and 5 becomes 0 (Loop) or 4.
        if (index < 0)
        {
            CurrentIndex = Loop ? ItemCount - 1 : 0;
        }
        else if (index >= ItemCount)
        {
            CurrentIndex = Loop ? 0 : ItemCount - 1;
        }
        else
        {
            CurrentIndex = index;
        }
        StateHasChanged();
    }

    internal void Previous() => GoTo(CurrentIndex - 1);

    internal void Next() => GoTo(CurrentIndex + 1);

    internal bool CanGoPrevious => Loop || CurrentIndex > 0;

    internal bool CanGoNext => Loop || CurrentIndex < ItemCount - 1;

    private string CssClass => ClassNames.cn("relative", Class);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", CssClass);
        builder.AddAttribute(2, "role", "region");
        builder.AddAttribute(3, "aria-roledescription", "carousel");
        builder.AddMultipleAttributes(4, AdditionalAttributes);
        builder.OpenComponent<CascadingValue<BbCarousel>>(5);
        builder.AddComponentParameter(6, "Value", this);
        // A non-fixed cascading value lets subscribers re-render whenever this component renders,
        // which is how StateHasChanged here reaches the items and buttons.
        builder.AddComponentParameter(7, "IsFixed", false);
        builder.AddComponentParameter(8, "ChildContent", (RenderFragment)(childBuilder =>
        {
            childBuilder.AddContent(9, ChildContent);
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }
}
