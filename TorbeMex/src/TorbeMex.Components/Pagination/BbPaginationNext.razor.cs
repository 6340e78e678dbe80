using TorbeMex.Icons.Lucide.Components;

namespace TorbeMex.Components;

/// <summary>
/// Pagination "Next" link component for navigating to the next page.
/// </summary>
public class BbPaginationNext : Microsoft.AspNetCore.Components.ComponentBase
{
    /// <summary>
    /// Cascading pagination context from BbPagination parent.
    /// </summary>
    [Microsoft.AspNetCore.Components.CascadingParameter]
    private PaginationContext? Context { get; set; }

    /// <summary>
    /// Gets or sets the href for the next page link.
    /// </summary>
    [Microsoft.AspNetCore.Components.Parameter]
    public string? Href { get; set; }

    /// <summary>
    /// Gets or sets whether the link is disabled.
    /// If null, automatically determined by pagination state (no next page).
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
    /// This is called in addition to the automatic page increment.
    /// </summary>
    [Microsoft.AspNetCore.Components.Parameter]
    public Microsoft.AspNetCore.Components.EventCallback OnClick { get; set; }

    /// <summary>
    /// Gets or sets the text to display.
    /// If not specified, defaults to localized "Next".
    /// </summary>
    [Microsoft.AspNetCore.Components.Parameter]
    public string? Text { get; set; }

    /// <summary>
    /// Gets the effective text, using localizer default if Text is not provided.
    /// </summary>
    private string EffectiveText => Text ?? Localizer["Pagination.Next"];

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
        get
        {
            // An explicit Disabled value, true or false, always wins over the pagination state, so
            // passing false keeps the link enabled even on the last page.
            if (Disabled.HasValue)
            {
                return Disabled.Value;
            }

            // Auto-disable if we're on the last page
            return Context?.State is not null && !Context.State.CanGoNext;
        }
    }

    /// <summary>
    /// Gets the effective size, using "icon" if ShowText is false.
    /// </summary>
    private PaginationLinkSize EffectiveSize => ShowText ? Size : PaginationLinkSize.Icon;

    /// <summary>
    /// Renders the pagination link with its label and a trailing chevron icon.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals so the diff algorithm can match frames across
        // renders; keep each one unique and unchanged when editing.
        builder.OpenComponent<BbPaginationLink>(0);
        builder.AddComponentParameter(1, "Href", Href);
        builder.AddComponentParameter(2, "Size", EffectiveSize);
        builder.AddComponentParameter(3, "Class", CssClass);
        builder.AddComponentParameter(4, "Disabled", IsDisabled);
        // The click handler is always wired, even when disabled; whether a disabled link fires it
        // depends on BbPaginationLink.
        builder.AddComponentParameter(5, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, HandleClick));
        builder.AddMultipleAttributes(6, AdditionalAttributes);
        builder.AddComponentParameter(7, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(content =>
        {
            // Both branches render the label so screen readers still announce it; in icon-only
            // mode it is only visually hidden by sr-only.
            if (ShowText)
            {
                content.OpenElement(8, "span");
                content.AddContent(9, EffectiveText);
                content.CloseElement();
            }
            else
            {
                content.OpenElement(10, "span");
                content.AddAttribute(11, "class", "sr-only");
                content.AddContent(12, EffectiveText);
                content.CloseElement();
            }

            content.OpenComponent<LucideIcon>(13);
            content.AddComponentParameter(14, "Name", "chevron-right");
            content.AddComponentParameter(15, "Class", "h-4 w-4");
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private async System.Threading.Tasks.Task HandleClick()
    {
        // Increment page using shared state
        if (Context?.State is not null)
        {
            // The state is changed before OnPageChanged runs, so the parent receives the new page
            // number, not the old one.
            Context.State.NextPage();

            // Notify parent component that page changed
            if (Context.OnPageChanged is not null)
            {
                // OnPageChanged runs only when a context with state exists, and before the
                // component's own OnClick.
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
    /// The right padding in text mode makes room for the trailing chevron; icon-only mode uses a
    /// fixed 8x8 square to match the Icon size.
    /// </summary>
    private string CssClass => ClassNames.cn(ShowText ? "gap-1 pr-2.5" : "h-8 w-8", Class);

    [Microsoft.AspNetCore.Components.Inject]
    private IBbLocalizer Localizer { get; set; } = default!;
}
