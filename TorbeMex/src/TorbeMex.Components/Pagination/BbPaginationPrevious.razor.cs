using TorbeMex.Icons.Lucide.Components;

namespace TorbeMex.Components;

/// <summary>
/// Pagination "Previous" link component for navigating to the previous page.
/// </summary>
public class BbPaginationPrevious : Microsoft.AspNetCore.Components.ComponentBase
{
    /// <summary>
    /// Cascading pagination context from BbPagination parent.
    /// </summary>
    [Microsoft.AspNetCore.Components.CascadingParameter]
    private PaginationContext? Context { get; set; }

    /// <summary>
    /// Gets or sets the href for the previous page link.
    /// </summary>
    [Microsoft.AspNetCore.Components.Parameter]
    public string? Href { get; set; }

    /// <summary>
    /// Gets or sets whether the link is disabled.
    /// If null, automatically determined by pagination state (at first page).
    /// </summary>
    [Microsoft.AspNetCore.Components.Parameter]
    public bool? Disabled { get; set; }

    /// <summary>
    /// Gets or sets additional CSS classes to apply to the component.
    /// </summary>
    [Microsoft.AspNetCore.Components.Parameter]
    public string? Class { get; set; }

    /// <summary>
    /// Gets or sets additional HTML attributes to apply to the anchor element.
    /// </summary>
    [Microsoft.AspNetCore.Components.Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Gets or sets a callback that is invoked when the link is clicked.
    /// This is called in addition to the automatic page decrement.
    /// </summary>
    [Microsoft.AspNetCore.Components.Parameter]
    public Microsoft.AspNetCore.Components.EventCallback OnClick { get; set; }

    /// <summary>
    /// Gets or sets the text to display.
    /// If not specified, defaults to localized "Previous".
    /// </summary>
    [Microsoft.AspNetCore.Components.Parameter]
    public string? Text { get; set; }

    /// <summary>
    /// Gets the effective text, using localizer default if Text is not provided.
    /// </summary>
    private string EffectiveText => Text ?? Localizer["Pagination.Previous"];

    /// <summary>
    /// Gets or sets whether to show the text label (default: true).
    /// When false, only the icon is shown for a compact display.
    /// </summary>
    [Microsoft.AspNetCore.Components.Parameter]
    public bool ShowText { get; set; } = true;

    /// <summary>
    /// Gets or sets the button size.
    /// </summary>
    [Microsoft.AspNetCore.Components.Parameter]
    public PaginationLinkSize Size { get; set; } = PaginationLinkSize.Default;

    /// <summary>
    /// Gets a value indicating whether the button is disabled.
    /// </summary>
    private bool IsDisabled
    {
        // An explicit Disabled value always overrides the state-based default, in both directions.
        get
        {
            if (Disabled.HasValue)
            {
                return Disabled.Value;
            }

            // Auto-disable if we're on the first page
            return Context?.State is not null && !Context.State.CanGoPrevious;
        }
    }

    /// <summary>
    /// Gets the effective size, using "icon" if ShowText is false.
    /// </summary>
    private PaginationLinkSize EffectiveSize => ShowText ? Size : PaginationLinkSize.Icon;

    /// <summary>
    /// Renders the pagination link with a leading chevron icon and its label.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals that Blazor uses to match frames between renders;
        // keep them unique and stable.
        builder.OpenComponent<BbPaginationLink>(0);
        builder.AddComponentParameter(1, "Href", Href);
        builder.AddComponentParameter(2, "Size", EffectiveSize);
        builder.AddComponentParameter(3, "Class", CssClass);
        builder.AddComponentParameter(4, "Disabled", IsDisabled);
        builder.AddComponentParameter(5, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, HandleClick));
        builder.AddMultipleAttributes(6, AdditionalAttributes);
        builder.AddComponentParameter(7, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(content =>
        {
            // The icon comes before the label here, the mirror of the Next link; the CSS padding
            // below depends on this order.
            content.OpenComponent<LucideIcon>(8);
            content.AddComponentParameter(9, "Name", "chevron-left");
            content.AddComponentParameter(10, "Class", "h-4 w-4");
            content.CloseComponent();

            // The label is always rendered; when ShowText is false it is only visually hidden, so
            // assistive technology still reads it.
            if (ShowText)
            {
                content.OpenElement(11, "span");
                content.AddContent(12, EffectiveText);
                content.CloseElement();
            }
            else
            {
                content.OpenElement(13, "span");
                content.AddAttribute(14, "class", "sr-only");
                content.AddContent(15, EffectiveText);
                content.CloseElement();
            }
        }));
        builder.CloseComponent();
    }

    private async System.Threading.Tasks.Task HandleClick()
    {
        // Decrement page using shared state
        if (Context?.State is not null)
        {
            // The page is decremented before notifying, so OnPageChanged gets the new current
            // page.
            Context.State.PreviousPage();

            // Notify parent component that page changed
            if (Context.OnPageChanged is not null)
            {
                await Context.OnPageChanged(Context.State.CurrentPage);
            }
        }

        // Also invoke the component's OnClick callback if specified
        if (OnClick.HasDelegate)
        {
            await OnClick.InvokeAsync();
        }
    }

    /// <summary>
    /// Left padding balances the leading chevron; icon-only mode uses a fixed 8x8 box.
    /// </summary>
    private string CssClass => ClassNames.cn(ShowText ? "gap-1 pl-2.5" : "h-8 w-8", Class);

    [Microsoft.AspNetCore.Components.Inject]
    private IBbLocalizer Localizer { get; set; } = default!;
}
