using TorbeMex.Primitives.DashboardGrid;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using TorbeMex.Icons.Lucide.Components;

namespace TorbeMex.Components;

/// <summary>
/// A styled dashboard widget with header, content area, and drag/resize handles.
/// Must be placed inside a <see cref="BbDashboardGrid"/>.
/// </summary>
public class BbDashboardWidget : ComponentBase
{
    /// <summary>Gets or sets unique identifier for this widget.</summary>
    [Parameter, EditorRequired]
    public string Id { get; set; } = string.Empty;

    /// <summary>Gets or sets starting grid column (1-based).</summary>
    [Parameter]
    public int Column { get; set; } = 1;

    /// <summary>Gets or sets starting grid row (1-based).</summary>
    [Parameter]
    public int Row { get; set; } = 1;

    /// <summary>Gets or sets the number of columns this widget spans.</summary>
    [Parameter]
    public int ColumnSpan { get; set; } = 1;

    /// <summary>Gets or sets the number of rows this widget spans.</summary>
    [Parameter]
    public int RowSpan { get; set; } = 1;

    /// <summary>Gets or sets the minimum number of columns for resizing.</summary>
    [Parameter]
    public int MinColumnSpan { get; set; } = 1;

    /// <summary>Gets or sets the minimum number of rows for resizing.</summary>
    [Parameter]
    public int MinRowSpan { get; set; } = 1;

    /// <summary>Gets or sets the maximum number of columns for resizing.</summary>
    [Parameter]
    public int MaxColumnSpan { get; set; }

    /// <summary>Gets or sets the maximum number of rows for resizing.</summary>
    [Parameter]
    public int MaxRowSpan { get; set; }

    /// <summary>Gets or sets whether this widget can be dragged.</summary>
    [Parameter]
    public bool Draggable { get; set; } = true;

    /// <summary>Gets or sets whether this widget can be resized.</summary>
    [Parameter]
    public bool Resizable { get; set; } = true;

    /// <summary>Gets or sets whether this widget is static (not editable).</summary>
    [Parameter]
    public bool Static { get; set; }

    /// <summary>Gets or sets the widget title displayed in the default header.</summary>
    [Parameter]
    public string? Title { get; set; }

    /// <summary>Gets or sets a custom render fragment that replaces the default header entirely.</summary>
    [Parameter]
    public RenderFragment? Header { get; set; }

    /// <summary>Gets or sets the widget content.</summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>Gets or sets optional footer content.</summary>
    [Parameter]
    public RenderFragment? Footer { get; set; }

    /// <summary>Gets or sets whether to show a loading placeholder instead of content.</summary>
    [Parameter]
    public bool Loading { get; set; }

    /// <summary>Gets or sets the content shown while loading. Uses a default skeleton if not provided.</summary>
    [Parameter]
    public RenderFragment? LoadingContent { get; set; }

    /// <summary>Gets or sets the callback to invoke when the widget is removed.</summary>
    [Parameter]
    public EventCallback<string> OnRemove { get; set; }

    /// <summary>Gets or sets additional CSS classes.</summary>
    [Parameter]
    public string? Class { get; set; }

    /// <summary>Gets or sets additional HTML attributes.</summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    [Inject] private IBbLocalizer Localizer { get; set; } = default!;

    /// <summary>Dashboard grid context cascaded from the parent grid.</summary>
    [CascadingParameter]
    public DashboardGridContext? Context { get; set; }

    /// <summary>
    /// The context reference the widget last tracked, so that a new cascaded context can be told
    /// apart from a re-render with the same one.
    /// </summary>
    private DashboardGridContext? _trackedContext;

    /// <inheritdoc />
    protected override void OnInitialized()
    {
        TrackContext();
    }

    /// <inheritdoc />
    protected override void OnParametersSet()
    {
        // Only a change of context instance is handled here; parameter updates under the same
        // context leave the removed flag as it is.
        if (!ReferenceEquals(Context, _trackedContext))
        {
            TrackContext();

            // Reset _removed when the context has no record of this widget.
            if (_removed && Context?.GetWidgetPosition(Id) is null)
            {
                // A new context that has no position for this Id treats the widget as fresh, so it
                // renders again instead of staying hidden.
                _removed = false;
            }
        }
    }

    private void TrackContext()
    {
        _trackedContext = Context;
    }

    /// <summary>
    /// With no cascaded context every editing flag is false, so a widget outside a grid shows no
    /// remove button or handles.
    /// </summary>
    private bool _isEditable => !Static && (Context?.Editable ?? false);
    /// <summary>
    /// All four conditions must hold; Static overrides Resizable, and the grid must be in edit mode
    /// and allow resizing.
    /// </summary>
    private bool _showResizeHandle => Resizable && !Static && (Context?.AllowResize ?? false) && (Context?.Editable ?? false);
    private bool _isDraggable => Draggable && !Static && (Context?.AllowDrag ?? false) && (Context?.Editable ?? false);
    /// <summary>
    /// Set on remove and kept until a context change clears it, so the widget hides at once without
    /// waiting for the parent to drop it.
    /// </summary>
    private bool _removed;

    private string CssClass => ClassNames.cn(
        "rounded-lg border bg-card text-card-foreground shadow-sm relative overflow-hidden group flex flex-col h-full outline-none",
        _isDraggable ? "cursor-move" : "",
        Static ? "opacity-75" : "",
        Class
    );

    private async Task HandleRemove()
    {
        // Set before invoking the callback so the widget renders nothing even if the parent
        // re-renders it during the callback.
        _removed = true;
        await OnRemove.InvokeAsync(Id);
    }

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A removed widget emits no markup at all, including the primitive widget, so it leaves
        // the grid layout.
        if (_removed)
        {
            return;
        }

        // Layout, drag and resize state live in the primitive widget; this class only forwards
        // parameters and supplies the styled body.
        builder.OpenComponent<TorbeMex.Primitives.DashboardGrid.BbDashboardWidget>(0);
        builder.AddComponentParameter(1, "Id", Id);
        builder.AddComponentParameter(2, "Column", Column);
        builder.AddComponentParameter(3, "Row", Row);
        builder.AddComponentParameter(4, "ColumnSpan", ColumnSpan);
        builder.AddComponentParameter(5, "RowSpan", RowSpan);
        builder.AddComponentParameter(6, "MinColumnSpan", MinColumnSpan);
        builder.AddComponentParameter(7, "MinRowSpan", MinRowSpan);
        builder.AddComponentParameter(8, "MaxColumnSpan", MaxColumnSpan);
        builder.AddComponentParameter(9, "MaxRowSpan", MaxRowSpan);
        builder.AddComponentParameter(10, "Draggable", Draggable);
        builder.AddComponentParameter(11, "Resizable", Resizable);
        builder.AddComponentParameter(12, "Static", Static);
        // Passed as a lowercase "class" parameter, so it goes to the primitive by that name rather
        // than as the Class parameter.
        builder.AddComponentParameter(13, "class", CssClass);
        builder.AddMultipleAttributes(14, AdditionalAttributes);
        // The body is a method group, so the editing flags and Loading are read fresh each time
        // the primitive renders its content.
        builder.AddComponentParameter(15, "ChildContent", (RenderFragment)RenderWidgetBody);
        builder.CloseComponent();
    }

    private void RenderWidgetBody(RenderTreeBuilder builder)
    {
        // A custom Header replaces the default header; Title is used only when Header is null, and
        // neither renders a header.
        if (Header != null)
        {
            builder.AddContent(16, Header);
        }
        else if (Title != null)
        {
            builder.OpenComponent<BbDashboardWidgetHeader>(17);
            builder.AddComponentParameter(18, "ChildContent", (RenderFragment)(headerBuilder =>
            {
                headerBuilder.OpenElement(19, "span");
                headerBuilder.AddAttribute(20, "class", "text-sm font-semibold");
                headerBuilder.AddContent(21, Title);
                headerBuilder.CloseElement();
            }));
            builder.CloseComponent();
        }

        // The remove button appears only in edit mode and only when a handler is attached, so
        // there is never a button that does nothing.
        if (_isEditable && OnRemove.HasDelegate)
        {
            builder.OpenElement(22, "button");
            builder.AddAttribute(23, "type", "button");
            builder.AddAttribute(24, "class", "absolute top-2 right-2 z-20 p-1 rounded-md opacity-0 group-hover:opacity-100 transition-opacity text-muted-foreground hover:text-destructive hover:bg-destructive/10");
            builder.AddAttribute(25, "aria-label", Localizer["DashboardGrid.RemoveWidget"]);
            builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleRemove));
            // Stops the click reaching the widget so pressing remove does not also start a drag or
            // select the widget.
            builder.AddEventStopPropagationAttribute(27, "onclick", true);
            builder.OpenComponent<LucideIcon>(28);
            builder.AddComponentParameter(29, "Name", "trash");
            builder.AddComponentParameter(30, "Class", "h-4 w-4");
            builder.CloseComponent();
            builder.CloseElement();
        }

        // Sequence numbers continue from 31 into RenderBodyContent (33 to 35), and the footer
        // resumes at 36, so the numbers stay unique.
        builder.OpenComponent<BbDashboardWidgetContent>(31);
        builder.AddComponentParameter(32, "ChildContent", (RenderFragment)RenderBodyContent);
        builder.CloseComponent();

        if (Footer != null)
        {
            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "border-t px-4 py-2");
            builder.AddContent(38, Footer);
            builder.CloseElement();
        }

        if (_showResizeHandle)
        {
            // Each handle gets its own region, so the handles can reuse the sequences inside
            // RenderResizeHandle without clashing.
            RenderResizeHandle(builder, 39, "absolute top-0 left-0 w-4 h-4 cursor-nw-resize z-10", "nw");
            RenderResizeHandle(builder, 40, "absolute top-0 right-0 w-4 h-4 cursor-ne-resize z-10", "ne");
            RenderResizeHandle(builder, 41, "absolute bottom-0 left-0 w-4 h-4 cursor-sw-resize z-10", "sw");

            // The south-east handle is written inline because, unlike the others, it is focusable,
            // labelled and shows a grip icon.
            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "absolute bottom-0 right-0 w-4 h-4 cursor-se-resize z-10 opacity-0 group-hover:opacity-100 focus:opacity-100 transition-opacity");
            // Both data attributes give the direction and the owning widget, which pointer
            // handling reads to resize the widget.
            builder.AddAttribute(44, "data-dashboard-resize-handle", "se");
            builder.AddAttribute(45, "data-widget-id", Id);
            builder.AddAttribute(46, "role", "separator");
            builder.AddAttribute(47, "tabindex", "0");
            builder.AddAttribute(48, "aria-label", Localizer["DashboardGrid.ResizeWidget"]);
            builder.AddMarkupContent(49, "<svg class=\"w-4 h-4 text-muted-foreground\" viewBox=\"0 0 16 16\" fill=\"currentColor\"><circle cx=\"11\" cy=\"11\" r=\"1.5\"></circle>\n                <circle cx=\"7\" cy=\"11\" r=\"1.5\"></circle>\n                <circle cx=\"11\" cy=\"7\" r=\"1.5\"></circle></svg>");
            builder.CloseElement();

            RenderResizeHandle(builder, 50, "absolute top-0 left-4 right-4 h-2 cursor-n-resize", "n");
            RenderResizeHandle(builder, 51, "absolute bottom-0 left-4 right-4 h-2 cursor-s-resize", "s");
            RenderResizeHandle(builder, 52, "absolute top-4 right-0 bottom-4 w-2 cursor-e-resize", "e");
            RenderResizeHandle(builder, 53, "absolute top-4 left-0 bottom-4 w-2 cursor-w-resize", "w");
        }
    }

    private void RenderBodyContent(RenderTreeBuilder builder)
    {
        // While Loading is true, ChildContent is not rendered at all, not just hidden.
        if (Loading)
        {
            if (LoadingContent != null)
            {
                builder.AddContent(33, LoadingContent);
            }
            else
            {
                builder.AddMarkupContent(34, "<div class=\"flex flex-col gap-3 w-full h-full animate-pulse\"><div class=\"h-4 bg-muted rounded w-3/4\"></div>\n                    <div class=\"h-4 bg-muted rounded w-1/2\"></div>\n                    <div class=\"flex-1 bg-muted rounded\"></div></div>");
            }

            // Returns early so the placeholder and the content are never rendered together.
            return;
        }

        builder.AddContent(35, ChildContent);
    }

    /// <summary>
    /// Opens its own region so callers pass one outer sequence and the inner 0 to 3 can repeat for
    /// each handle.
    /// </summary>
    private void RenderResizeHandle(RenderTreeBuilder builder, int sequence, string cssClass, string direction)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", cssClass);
        builder.AddAttribute(2, "data-dashboard-resize-handle", direction);
        builder.AddAttribute(3, "data-widget-id", Id);
        builder.CloseElement();
        builder.CloseRegion();
    }
}
