/*
 * Renders the button that advances a carousel by one slide. A click calls the cascaded carousel's
 * Next, which wraps or clamps through GoTo and re-renders the carousel and its subscribers. The
 * button's disabled state is read from CanGoNext on each render.
 */
using TorbeMex.Icons.Lucide.Components;
using TorbeMex.Primitives;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace TorbeMex.Components;

public class BbCarouselNext : ComponentBase
{
    [CascadingParameter]
    public BbCarousel? Context { get; set; }

    [Parameter]
    public string? Class { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    [Inject]
    private IBbLocalizer Localizer { get; set; } = null!;

    private void HandleClick()
    {
        Context?.Next();
    }

    private string PositionClass => Context?.Orientation == CarouselOrientation.Horizontal
        ? "-right-12 top-1/2 -translate-y-1/2"
        : "-bottom-12 left-1/2 -translate-x-1/2 rotate-90";

    private string CssClass => ClassNames.cn(
        "absolute h-8 w-8 rounded-full",
        "focus-visible:outline-none focus-visible:ring-2 focus-visible:ring-ring",
        "inline-flex items-center justify-center",
        "border bg-background shadow-sm",
        "hover:bg-accent hover:text-accent-foreground",
        "disabled:pointer-events-none disabled:opacity-50",
        PositionClass,
        Class
    );

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", CssClass);
        // Disabled on the last slide unless Loop is on, in which case CanGoNext stays true.
        builder.AddAttribute(3, "disabled", (object?)(!Context?.CanGoNext));
        builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClick));
        builder.AddAttribute(5, "aria-label", Localizer["Carousel.NextSlide"]);
        // These are added after the fixed attributes, so a caller's class, type, disabled or
        // aria-label with a matching name replaces the ones above.
        builder.AddMultipleAttributes(6, AdditionalAttributes);
        builder.OpenComponent<LucideIcon>(7);
        builder.AddComponentParameter(8, "Name", "arrow-right");
        builder.AddComponentParameter(9, "Class", "h-4 w-4");
        builder.CloseComponent();
        builder.AddMarkupContent(10, "\n    ");
        builder.OpenElement(11, "span");
        builder.AddAttribute(12, "class", "sr-only");
        // The same localized text serves as the aria-label and as this visually hidden span read
        // by screen readers.
        builder.AddContent(13, Localizer["Carousel.NextSlide"]);
        builder.CloseElement();
        builder.CloseElement();
    }
}
