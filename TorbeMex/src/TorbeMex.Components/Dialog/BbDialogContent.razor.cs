using TorbeMex.Icons.Lucide.Components;
using TorbeMex.Primitives;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using DialogPrimitives = TorbeMex.Primitives.Dialog;

namespace TorbeMex.Components;

/// <summary>
/// Dialog content wrapper. Handles portal + overlay + content positioning automatically.
/// </summary>
public class BbDialogContent : ComponentBase
{
    /// <summary>
    /// Gets or sets the content to render inside the dialog.
    /// </summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Gets or sets additional CSS classes.
    /// </summary>
    [Parameter]
    public string? Class { get; set; }

    /// <summary>
    /// Gets or sets whether to show the close button. Defaults to true.
    /// </summary>
    [Parameter]
    public bool ShowClose { get; set; } = true;

    /// <summary>
    /// Gets or sets whether clicking the overlay closes the dialog. Defaults to true.
    /// </summary>
    [Parameter]
    public bool CloseOnOverlayClick { get; set; } = true;

    /// <summary>
    /// Gets or sets whether pressing Escape closes the dialog. Defaults to true.
    /// </summary>
    [Parameter]
    public bool CloseOnEscape { get; set; } = true;

    /// <summary>
    /// Gets or sets whether focus is trapped within the dialog. Defaults to true.
    /// </summary>
    [Parameter]
    public bool TrapFocus { get; set; } = true;

    /// <summary>
    /// Gets or sets how focus is managed when the dialog opens.
    /// </summary>
    [Parameter]
    public FocusTrapInitialFocus InitialFocus { get; set; }

    /// <summary>
    /// Gets or sets an element to focus when the dialog opens.
    /// </summary>
    [Parameter]
    public ElementReference? InitialFocusElement { get; set; }

    /// <summary>
    /// Gets or sets whether to lock body scroll. Defaults to true.
    /// </summary>
    [Parameter]
    public bool LockScroll { get; set; } = true;

    /// <summary>
    /// Gets or sets the callback invoked when Escape is pressed.
    /// </summary>
    [Parameter]
    public EventCallback<KeyboardEventArgs> OnEscapeKeyDown { get; set; }

    /// <summary>
    /// Gets or sets additional HTML attributes.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Container element selector for portal.
    /// </summary>
    [Parameter]
    public string? Container { get; set; }

    [Inject]
    private IBbLocalizer Localizer { get; set; } = default!;

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The overlay and panel are rendered through the portal so they sit outside the caller's
        // layout; Container is passed through unchanged, so null leaves the choice to the portal.
        builder.OpenComponent<DialogPrimitives.BbDialogPortal>(0);
        builder.AddComponentParameter(1, "Container", Container);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)RenderPortalContent);
        builder.CloseComponent();
    }

    private void RenderPortalContent(RenderTreeBuilder builder)
    {
        // The overlay is emitted before the panel so the panel follows it in document order; both
        // use z-50, so that order is what puts the panel on top.
        builder.OpenComponent<DialogPrimitives.BbDialogOverlay>(3);
        builder.AddComponentParameter(4, "class", "fixed inset-0 z-50 bg-black/80 data-[state=open]:animate-in data-[state=closed]:animate-out data-[state=closed]:fade-out-0 data-[state=open]:fade-in-0");
        builder.AddComponentParameter(5, "CloseOnClick", CloseOnOverlayClick);
        builder.CloseComponent();

        // Sequence numbers here continue from the overlay's (3 to 27 across the nested fragments)
        // and must stay fixed constants so the diffing can match frames between renders.
        builder.OpenComponent<DialogPrimitives.BbDialogContent>(7);
        builder.AddComponentParameter(8, "class", GetClassNames());
        builder.AddComponentParameter(9, "CloseOnEscape", CloseOnEscape);
        builder.AddComponentParameter(10, "TrapFocus", TrapFocus);
        builder.AddComponentParameter(11, "InitialFocus", InitialFocus);
        builder.AddComponentParameter(12, "InitialFocusElement", InitialFocusElement);
        builder.AddComponentParameter(13, "LockScroll", LockScroll);
        builder.AddComponentParameter(14, "OnEscapeKeyDown", OnEscapeKeyDown);
        // Unmatched attributes are added after the named parameters, so a caller-supplied
        // attribute with the same name as one of them takes precedence.
        builder.AddMultipleAttributes(15, AdditionalAttributes);
        builder.AddComponentParameter(16, "ChildContent", (RenderFragment)RenderDialogBody);
        builder.CloseComponent();
    }

    private void RenderDialogBody(RenderTreeBuilder builder)
    {
        // Caller content comes first and the close button last, so the button is the last tab stop
        // inside the trapped panel.
        builder.AddContent(17, ChildContent);

        if (ShowClose)
        {
            builder.OpenComponent<DialogPrimitives.BbDialogClose>(18);
            builder.AddComponentParameter(19, "class", "absolute right-4 top-4 rounded-sm opacity-70 ring-offset-background transition-opacity hover:opacity-100 focus:outline-none focus:ring-2 focus:ring-ring focus:ring-offset-2 disabled:pointer-events-none data-[state=open]:bg-accent data-[state=open]:text-muted-foreground");
            builder.AddComponentParameter(20, "ChildContent", (RenderFragment)RenderCloseButtonContent);
            builder.CloseComponent();
        }
    }

    private void RenderCloseButtonContent(RenderTreeBuilder builder)
    {
        // The icon carries no text, so the visually hidden span below gives screen readers a
        // localized label for the button.
        builder.OpenComponent<LucideIcon>(21);
        builder.AddComponentParameter(22, "Name", "x");
        builder.AddComponentParameter(23, "Class", "h-4 w-4");
        builder.CloseComponent();

        builder.OpenElement(25, "span");
        builder.AddAttribute(26, "class", "sr-only");
        builder.AddContent(27, Localizer["Dialog.Close"]);
        builder.CloseElement();
    }

    private string GetClassNames()
    {
        // The left and top 50% offsets plus the negative 50% translates centre the panel on the
        // viewport regardless of its size.
        var baseClasses = "fixed left-[50%] top-[50%] z-50 grid w-full max-w-lg translate-x-[-50%] translate-y-[-50%]";
        var panel = "gap-4 border bg-background p-6 shadow-lg duration-200";
        var animate = "data-[state=open]:animate-in data-[state=closed]:animate-out";
        var fade = "data-[state=closed]:fade-out-0 data-[state=open]:fade-in-0";
        var zoom = "data-[state=closed]:zoom-out-95 data-[state=open]:zoom-in-95";
        var rounded = "sm:rounded-lg";

        // Class is passed last so caller classes can override the defaults, assuming cn resolves
        // conflicting utilities in favour of later arguments.
        return ClassNames.cn(baseClasses, panel, animate, fade, zoom, rounded, Class);
    }
}
