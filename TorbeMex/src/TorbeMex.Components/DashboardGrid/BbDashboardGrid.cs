using System.Diagnostics.CodeAnalysis;
using TorbeMex.Primitives.DashboardGrid;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using PxGridState = TorbeMex.Primitives.DashboardGrid.DashboardGridState;
using PxGridContext = TorbeMex.Primitives.DashboardGrid.DashboardGridContext;
using PxBbDashboardGrid = TorbeMex.Primitives.DashboardGrid.BbDashboardGrid;

namespace TorbeMex.Components;

/// <summary>
/// Styled dashboard grid component with drag, resize, and responsive breakpoint support.
/// Wraps the primitive dashboard grid with styled defaults.
/// </summary>
public class BbDashboardGrid : ComponentBase, IAsyncDisposable
{
    private const string EmptyIconMarkup =
        "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\">" +
        "<rect width=\"7\" height=\"9\" x=\"3\" y=\"3\" rx=\"1\"></rect>\n" +
        "<rect width=\"7\" height=\"5\" x=\"14\" y=\"3\" rx=\"1\"></rect>\n" +
        "<rect width=\"7\" height=\"9\" x=\"14\" y=\"12\" rx=\"1\"></rect>\n" +
        "<rect width=\"7\" height=\"5\" x=\"3\" y=\"16\" rx=\"1\"></rect></svg>";

    private const string AddIconMarkup =
        "<svg class=\"h-4 w-4\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\">" +
        "<path d=\"M5 12h14\"></path><path d=\"M12 5v14\"></path></svg>\n";

    private const string AddButtonClass =
        "inline-flex items-center gap-2 rounded-md border bg-background px-3 py-1.5 text-sm font-medium text-muted-foreground hover:bg-accent hover:text-accent-foreground transition-colors";

    [Inject] private IBbLocalizer Localizer { get; set; } = null!;
    [Inject] private IJSRuntime JS { get; set; } = null!;

    // Grid configuration
    [Parameter] public int Columns { get; set; } = 24;
    [Parameter] public int RowHeight { get; set; } = 40;
    [Parameter] public int Gap { get; set; } = 8;

    /// <summary>Limits the grid to a fixed number of rows. 0 = auto (grows indefinitely). When set, grid-template-rows is used.</summary>
    [Parameter] public int MaxRows { get; set; }

    // Behavior
    [Parameter] public bool AllowDrag { get; set; } = true;
    [Parameter] public bool AllowResize { get; set; } = true;
    [Parameter] public bool Editable { get; set; } = true;

    // Display options
    /// <summary>When true, widgets are compacted upward after drag/resize/breakpoint changes</summary>
    [Parameter] public bool Compact { get; set; } = true;

    /// <summary>When true, empty grid cells show a guide to help users see where widgets can be placed.</summary>
    [Parameter] public bool ShowGridGuide { get; set; } = true;

    /// <summary>Number of columns at medium breakpoint (default: 12).</summary>
    [Parameter] public int MediumColumns { get; set; } = 12;

    /// <summary>Number of columns at small breakpoint (default: 2).</summary>
    [Parameter] public int SmallColumns { get; set; } = 2;

    /// <summary>Pixel width threshold for medium breakpoint (default: 1024).</summary>
    [Parameter] public int MediumBreakpoint { get; set; } = 1024;

    /// <summary>Pixel width threshold for small breakpoint (default: 768).</summary>
    [Parameter] public int SmallBreakpoint { get; set; } = 768;

    /// <summary>Background texture of the grid.</summary>
    [Parameter] public DashboardBackground Background { get; set; } = DashboardBackground.Grid;

    /// <summary>
    /// Fixed pixel width per grid cell. When set (&gt; 0), the grid uses a fixed column width instead of stretching
    /// to fill the container (<c>1fr</c>).
    /// When 0 (default), uses responsive <c>1fr</c> columns.
    /// </summary>
    [Parameter] public int CellWidth { get; set; }

    /// <summary>Minimum grid width in pixels. Enables horizontal scroll when container is narrower. 0 = no minimum.</summary>
    [Parameter] public int MinWidth { get; set; }

    /// <summary>Maximum grid width in pixels. 0 = no maximum (unbounded).</summary>
    [Parameter] public int MaxWidth { get; set; }

    // State
    /// <summary>Grid state holding per-breakpoint layouts. Use for edit mode (users can drag/resize widgets).</summary>
    [Parameter] public PxGridState? State { get; set; }

    /// <summary>Two-way bound grid state. Use with <c>@bind-State</c> for edit mode.</summary>
    [Parameter] public EventCallback<PxGridState> StateChanged { get; set; }

    // Events
    /// <summary>Fires after a widget is dragged to a new position.</summary>
    [Parameter] public EventCallback<WidgetDragEventArgs> OnWidgetDragEnd { get; set; }

    /// <summary>Fires after a widget is resized to a new size.</summary>
    [Parameter] public EventCallback<WidgetResizeEventArgs> OnWidgetResizeEnd { get; set; }

    /// <summary>Fires when widget positions change (drag, resize, or compact). Delivers the updated layout.</summary>
    [Parameter] public EventCallback<DashboardGridLayout> OnLayoutChanged { get; set; }

    /// <summary>Fires when the active breakpoint changes as reported by JS.</summary>
    [Parameter] public EventCallback<DashboardBreakpoint> OnBreakpointChanged { get; set; }

    /// <summary>When true, shows a skeleton loading placeholder instead of the grid content.</summary>
    [Parameter] public bool Loading { get; set; }

    /// <summary>Custom content to display during loading. When null, shows default skeleton rows.</summary>
    [Parameter] public RenderFragment? LoadingContent { get; set; }

    /// <summary>Custom content to display when the grid has no widgets. When null, shows default empty state with icon, message, and optional "Add widget" button (wired to <see cref="OnAddWidget"/>).</summary>
    [Parameter] public RenderFragment? EmptyContent { get; set; }

    /// <summary>Fires when the internal "Add widget" button is clicked in the default empty state. Not used when <see cref="EmptyContent"/> is provided.</summary>
    [Parameter] public EventCallback OnAddWidget { get; set; }

    /// <summary>When true, shows a border around the grid container.</summary>
    [Parameter] public bool Border { get; set; }

    // Accessibility
    [Parameter] public string? AriaLabel { get; set; }

    // Content and styling
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public string? Class { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object>? AdditionalAttributes { get; set; }

    private PxGridContext _context = new();
    private string _instanceId = Guid.NewGuid().ToString("N");
    private int _lastStateVersion = -1;
    private IJSObjectReference? _jsModule;
    private DotNetObjectReference<BbDashboardGrid>? _dotNetRef;
    private bool _jsInitialized;
    private bool _disposed;
    private bool _positioned;
    private bool _wasLoading;
    private DashboardBreakpoint _lastBreakpoint = DashboardBreakpoint.Large;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Loading)
        {
            if (LoadingContent != null)
            {
                builder.AddContent(0, LoadingContent);
            }
            else
            {
                RenderLoadingSkeleton(builder, 1);
            }
            return;
        }

        if (_useScrollWrapper)
        {
            // The scroll wrapper sits outside the grid so fixed cell widths, MinWidth or MaxWidth
            // can overflow it and scroll horizontally instead of squeezing the columns.
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "style", ScrollWrapperStyle);
            builder.AddAttribute(4, "class", ScrollWrapperClass);
            // Sequence numbers 5 and 6 differ between the wrapped and unwrapped branches so the
            // diff engine treats them as distinct frames; giving both the same number would let a
            // switch between modes reuse the wrong subtree.
            RenderGrid(builder, 5);
            builder.CloseElement();
        }
        else
        {
            RenderGrid(builder, 6);
        }

        // The polite live region is rendered in every non-loading state, outside the grid, and its
        // id is derived from the instance id so several grids on one page each have their own
        // announcer.
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "aria-live", "polite");
        builder.AddAttribute(9, "class", "sr-only");
        builder.AddAttribute(10, "id", _instanceId + "-live");
        builder.CloseElement();
    }

    private void RenderGrid(RenderTreeBuilder builder, int sequence)
    {
        // A region gives the grid its own sequence numbering, so the child numbers 0 to 11 never
        // clash with the caller's numbers.
        builder.OpenRegion(sequence);
        builder.OpenComponent<PxBbDashboardGrid>(0);
        builder.AddComponentParameter(1, "Context", _context);
        builder.AddComponentParameter(2, "AriaLabel", AriaLabel);
        builder.AddComponentParameter(3, "class", CssClass);
        builder.AddComponentParameter(4, "style", GridStyle);
        builder.AddComponentParameter(5, "data-dashboard-id", _instanceId);
        builder.AddComponentParameter(6, "data-show-grid-guide", ShowGridGuide ? "true" : "false");
        // Stays "false" until JS reports compacted positions, so the grid can stay hidden rather
        // than showing widgets at their uncompacted spots first.
        builder.AddComponentParameter(7, "data-positioned", _positioned ? "true" : "false");
        // CaptureUnmatchedValues can leave AdditionalAttributes null when no extra attributes are
        // passed.
        builder.AddMultipleAttributes(8, AdditionalAttributes!);
        builder.AddAttribute(9, "ChildContent", (RenderFragment)(content =>
        {
            // The empty state is added alongside ChildContent, not instead of it, so child
            // components still render and can register widgets that then make this state
            // disappear.
            if (_hasNoWidgets)
            {
                content.AddContent(10, EmptyState);
            }
            content.AddContent(11, ChildContent);
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void RenderLoadingSkeleton(RenderTreeBuilder builder, int sequence)
    {
        var columnTemplate = $"grid-template-columns: repeat({Columns}, 1fr);";
        // A widget spanning n rows also spans n-1 gaps; with RowHeight 40 and Gap 8 this gives
        // 4*40 + 3*8 = 184px, and the tall cell gives 8*40 + 7*8 = 376px.
        var shortHeight = $"{(RowHeight * 4) + (Gap * 3)}px";
        var tallHeight = $"{(RowHeight * 8) + (Gap * 7)}px";

        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", LoadingContainerClass);
        builder.AddAttribute(2, "role", "status");
        builder.AddAttribute(3, "aria-label", Localizer["DashboardGrid.Loading"]);

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "space-y-4 w-full");

        // First row: four equal cells
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "grid gap-2");
        builder.AddAttribute(8, "style", columnTemplate);
        for (var cell = 0; cell < 4; cell++)
        {
            // Integer division: with 24 columns each cell spans 6; with a column count below 4 the
            // span becomes 0.
            RenderSkeletonCell(builder, 9, Columns / 4, shortHeight);
        }
        builder.CloseElement();

        // Second row: two-thirds and one-third cells
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "grid gap-2");
        builder.AddAttribute(12, "style", columnTemplate);
        // Multiplication comes before division so the two-thirds span stays exact where it can: 24
        // gives 16 and 8, filling the row; other counts may leave a gap because both spans round
        // down.
        RenderSkeletonCell(builder, 13, Columns * 2 / 3, tallHeight);
        RenderSkeletonCell(builder, 14, Columns / 3, tallHeight);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    private static void RenderSkeletonCell(RenderTreeBuilder builder, int sequence, int span, string height)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style", $"grid-column: span {span}");
        builder.OpenComponent<BbSkeleton>(2);
        builder.AddComponentParameter(3, "Class", "rounded-lg w-full");
        builder.AddComponentParameter(4, "Height", height);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseRegion();
    }

    // JS callbacks (invoked from dashboard-grid.js)
    [JSInvokable]
    public async Task JsOnWidgetDragEnd(string widgetId, int column, int row)
    {
        // JS can still call back after disposal while a drag is in flight; later calls would touch
        // a context that no longer raises state changes to this component.
        if (_disposed) return;
        var oldPos = _context.GetWidgetPosition(widgetId);
        // The old position is copied before the silent update changes the context, so event args
        // report the real before and after; a widget unknown to the context falls back to a 1x1 at
        // column 1, row 1.
        var oldPosition = oldPos is not null ? oldPos with { } : new WidgetPosition(widgetId, 1, 1, 1, 1);
        var newPosition = oldPosition with { Column = column, Row = row };

        // Dragging moves a widget without resizing it, so the spans come from the old position.
        _context.UpdateWidgetPositionSilent(widgetId, column, row, oldPosition.ColumnSpan, oldPosition.RowSpan);
        // Unlike the other JS callbacks, this Notify is not wrapped in the _insideCompact flag, so
        // it also flags a compaction for the next render.
        _context.Notify();

        if (OnWidgetDragEnd.HasDelegate)
        {
            await OnWidgetDragEnd.InvokeAsync(new WidgetDragEventArgs
            {
                WidgetId = widgetId,
                OldPosition = oldPosition,
                NewPosition = newPosition
            });
        }

        if (OnLayoutChanged.HasDelegate)
        {
            await OnLayoutChanged.InvokeAsync(_context.State.GetActiveLayout());
        }
    }

    [JSInvokable]
    public async Task JsOnWidgetResizeEnd(string widgetId, int column, int row, int columnSpan, int rowSpan)
    {
        if (_disposed) return;
        var oldPos = _context.GetWidgetPosition(widgetId);
        var oldPosition = oldPos is not null ? oldPos with { } : new WidgetPosition(widgetId, 1, 1, 1, 1);
        var newPosition = oldPosition
            with
        {
            Column = column,
            Row = row,
            ColumnSpan = columnSpan,
            RowSpan = rowSpan
        };

        _context.UpdateWidgetPositionSilent(widgetId, column, row, columnSpan, rowSpan);
        // Raised around Notify so HandleContextStateChanged skips flagging another compaction; JS
        // has already placed the widgets, and a new request would loop back here.
        _insideCompact = true;
        _context.Notify();
        _insideCompact = false;

        if (OnWidgetResizeEnd.HasDelegate)
        {
            await OnWidgetResizeEnd.InvokeAsync(new WidgetResizeEventArgs
            {
                WidgetId = widgetId,
                OldPosition = oldPosition,
                NewPosition = newPosition
            });
        }

        if (OnLayoutChanged.HasDelegate)
        {
            await OnLayoutChanged.InvokeAsync(_context.State.GetActiveLayout());
        }
    }

    [JSInvokable]
    public async Task JsOnBreakpointChanged(string breakpoint)
    {
        if (_disposed) return;
        // Any string other than "small" or "medium", including an unexpected one, maps to Large.
        var newBreakpoint = breakpoint switch
        {
            "small" => DashboardBreakpoint.Small,
            "medium" => DashboardBreakpoint.Medium,
            _ => DashboardBreakpoint.Large
        };

        // Repeated reports of the same breakpoint, such as on every resize event, cause no context
        // change, event or render.
        if (newBreakpoint != _lastBreakpoint)
        {
            _lastBreakpoint = newBreakpoint;
            _context.SetActiveBreakpoint(newBreakpoint);

            if (OnBreakpointChanged.HasDelegate)
            {
                await OnBreakpointChanged.InvokeAsync(newBreakpoint);
            }

            // Force re-render
            StateHasChanged();
        }
    }

    /// <summary>Called by JS after reflow resolves overlaps. Updates context positions and fires events.</summary>
    [JSInvokable]
    public async Task JsOnLayoutResolved(string draggedWidgetId, LayoutChangeDto[] changes)
    {
        if (_disposed) return;

        WidgetDragEventArgs? dragArgs = null;
        foreach (var change in changes)
        {
            var pos = _context.GetWidgetPosition(change.Id);
            if (pos is null) continue;

            // Old position is captured before the update; event args reuse it as OldPosition.
            var oldPosition = pos with { };
            _context.UpdateWidgetPositionSilent(change.Id, change.Col, change.Row, oldPosition.ColumnSpan, oldPosition.RowSpan);

            // Only the dragged widget raises OnWidgetDragEnd; widgets pushed aside by reflow are
            // reported only through OnLayoutChanged.
            if (change.Id == draggedWidgetId && OnWidgetDragEnd.HasDelegate)
            {
                var newPos = oldPosition with { Column = change.Col, Row = change.Row };
                dragArgs = new WidgetDragEventArgs { WidgetId = draggedWidgetId, OldPosition = oldPosition, NewPosition = newPos };
            }
        }

        _insideCompact = true;
        _context.Notify();
        _insideCompact = false;

        // The drag event fires after Notify, so handlers see the context with all reflowed
        // positions applied.
        if (dragArgs is not null)
        {
            await OnWidgetDragEnd.InvokeAsync(dragArgs);
        }

        if (OnLayoutChanged.HasDelegate)
        {
            await OnLayoutChanged.InvokeAsync(_context.State.GetActiveLayout());
        }
    }

    /// <summary>Called by JS with compacted position data. Server updates its model to avoid DOM mismatch.</summary>
    [JSInvokable]
    public async Task JsOnCompactComplete(PositionDto[] positions)
    {
        if (_disposed) return;

        foreach (var dto in positions)
        {
            // Spans come from JS here, so the server model matches the DOM that JS has already
            // laid out.
            _context.UpdateWidgetPositionSilent(dto.WidgetId, dto.Col, dto.Row, dto.ColSpan, dto.RowSpan);
        }

        // Set before Notify so the render it triggers shows the grid with data-positioned "true".
        _positioned = true;
        _insideCompact = true;
        _context.Notify();
        _insideCompact = false;

        if (OnLayoutChanged.HasDelegate)
        {
            await OnLayoutChanged.InvokeAsync(_context.State.GetActiveLayout());
        }
    }

    /// <summary>
    /// A fixed cell width keeps the full column count at every breakpoint; the scroll wrapper deals
    /// with narrow screens.
    /// </summary>
    private int ActiveColumns =>
        EffectiveCellWidth > 0
            ? Columns
            : _context.State.ActiveBreakpoint switch
            {
                DashboardBreakpoint.Large => Columns,
                DashboardBreakpoint.Medium => MediumColumns,
                DashboardBreakpoint.Small => SmallColumns,
                _ => Columns
            };

    /// <summary>
    /// The guide texture appears only in edit mode with the guide on and a texture chosen.
    /// </summary>
    private bool _showBackground => Background != DashboardBackground.None && Editable && ShowGridGuide;

    private string? CssClass => ClassNames.cn(
        "relative grid",
        Border && !_useScrollWrapper ? "rounded-lg border p-4" : "",
        _showBackground ? "bb-guide-background-grid" : "",
        Class
    );

    private int EffectiveCellWidth => CellWidth;

    private bool _useScrollWrapper => EffectiveCellWidth > 0 || MinWidth > 0 || MaxWidth > 0;

    private string ScrollWrapperClass => ClassNames.cn(
        "overflow-auto",
        Border ? "rounded-lg border p-4" : ""
    );

    private RenderFragment EmptyState => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", EmptyContainerClass);
        if (EmptyContent != null)
        {
            builder.AddContent(2, EmptyContent);
        }
        else
        {
            builder.OpenComponent<BbEmpty>(3);
            builder.AddComponentParameter(4, "Title", Localizer["DashboardGrid.NoWidgets"]);
            // The description is shown only when an "Add widget" button can go with it.
            builder.AddComponentParameter(5, "Description", OnAddWidget.HasDelegate ? Localizer["DashboardGrid.NoWidgetsDescription"] : null);
            builder.AddComponentParameter(6, "Size", EmptySize.Small);
            builder.AddAttribute(7, "Icon", (RenderFragment)(icon => icon.AddMarkupContent(8, EmptyIconMarkup)));
            builder.AddAttribute(9, "ChildContent", (RenderFragment)(content =>
            {
                if (OnAddWidget.HasDelegate)
                {
                    content.OpenElement(10, "button");
                    content.AddAttribute(11, "type", "button");
                    content.AddAttribute(12, "class", AddButtonClass);
                    // Created with this component as receiver so the click re-renders this
                    // component after OnAddWidget runs.
                    content.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAddWidget));
                    content.AddMarkupContent(14, AddIconMarkup);
                    content.AddContent(15, Localizer["DashboardGrid.AddWidget"]);
                    content.CloseElement();
                }
            }));
            builder.CloseComponent();
        }
        builder.CloseElement();
    };

    private string ScrollWrapperStyle
    {
        get
        {
            var parts = new List<string>();
            if (MaxWidth > 0)
            {
                parts.Add($"max-width: {MaxWidth}px");
            }
            else
            {
                // Without MaxWidth the wrapper is still held to its container, so overflow scrolls
                // inside it rather than widening the page.
                parts.Add("max-width: 100%");
            }
            return string.Join("; ", parts) + ";";
        }
    }

    private string GridStyle
    {
        get
        {
            var effectiveCellWidth = EffectiveCellWidth;
            var columnTemplate = effectiveCellWidth > 0
                ? $"repeat({ActiveColumns}, {effectiveCellWidth}px)"
                : $"repeat({ActiveColumns}, 1fr)";
            var style = $"grid-template-columns: {columnTemplate}; grid-auto-rows: {RowHeight}px; gap: {Gap}px;" +
                       $" --bb-dashboard-columns: {ActiveColumns}; --bb-dashboard-row-height: {RowHeight}px; --bb-dashboard-gap: {Gap}px;" +
                       (MaxRows > 0 ? $" grid-template-rows: repeat({MaxRows}, {RowHeight}px);" : "");

            if (effectiveCellWidth > 0)
            {
                // Constrain total grid width to fixed-column area:
                var fixedWidth = (ActiveColumns * effectiveCellWidth) + ((ActiveColumns - 1) * Gap);
                style += $" width: {fixedWidth}px;";
            }

            // On the grid, not the wrapper, so a narrower container scrolls the grid inside it.
            if (MinWidth > 0)
            {
                style += $" min-width: {MinWidth}px;";
            }

            // When the grid has no widgets, set a minimum height so the empty state fills
            // a substantial area instead of collapsing to zero height.
            if (_hasNoWidgets)
            {
                var emptyStateRows = 4;
                // 4 rows with 3 gaps: with RowHeight 40 and Gap 8 this gives 4*40 + 3*8 = 184px.
                var minHeight = (emptyStateRows * RowHeight) + ((emptyStateRows - 1) * Gap);
                style += $" min-height: {minHeight}px;";
            }

            return style;
        }
    }

    /// <summary>True when the grid has no widgets and is not in a loading state.</summary>
    private bool _hasNoWidgets => !Loading && _context.State.GetActiveLayout().Positions.Count == 0;

    private string LoadingContainerClass => ClassNames.cn(
        "flex items-center justify-center py-12",
        Border ? "rounded-lg border p-4" : ""
    );

    private string EmptyContainerClass =>
        "absolute inset-0 z-10 flex flex-col items-center justify-center gap-3 text-muted-foreground bg-background";

    protected override void OnInitialized()
    {
        if (State != null)
        {
            // Without a State the default context from the field initializer stays, with its own
            // state.
            _context = new PxGridContext(State);
            _lastStateVersion = State.Version;
        }
        SyncContextParameters();
        _context.OnStateChanged += HandleContextStateChanged;
    }

    protected override void OnParametersSet()
    {
        // A new context is built only when the State version changes, so parameter sets carrying
        // the same version keep the current positions; the handler is moved so the old context no
        // longer calls back.
        if (State != null && State.Version != _lastStateVersion)
        {
            _context.OnStateChanged -= HandleContextStateChanged;
            _context = new PxGridContext(State);
            _context.OnStateChanged += HandleContextStateChanged;
            _lastStateVersion = State.Version;
        }

        // Reset JS state when transitioning from loading to not-loading (navigate-back scenario)
        if (_wasLoading && !Loading)
        {
            // Coming back from loading renders a fresh grid element, so the JS side must be set up
            // again for the new DOM.
            _jsInitialized = false;
            _positioned = false; // fresh data — hide grid until JS compacts positions
        }
        // Recorded after the check so only the Loading-to-loaded change triggers a reset.
        _wasLoading = Loading;

        SyncContextParameters();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Runs after every render until set-up succeeds, since JS set-up swallows disconnect
        // errors and leaves _jsInitialized false.
        if (!Loading && !_jsInitialized)
        {
            await InitializeJsAsync();
        }
        else if (_jsInitialized && _jsModule != null)
        {
            await SyncJsOptionsAsync();

            // Trigger compaction after state-changing re-renders
            // by re-running compact so JS repositions widgets within the updated grid dimensions
            if (_compactRequested)
            {
                _compactRequested = false;
                try
                {
                    // Compaction is requested after render so JS measures the DOM that the new
                    // state produced.
                    await _jsModule.InvokeVoidAsync("requestCompact", _instanceId);
                }
                catch (Exception ex) when (ex is JSDisconnectedException or TaskCanceledException or ObjectDisposedException) { }
            }
        }
    }

    private async Task SyncJsOptionsAsync()
    {
        try
        {
            // Sent after every render so parameter changes reach JS without a new set-up.
            await _jsModule!.InvokeVoidAsync("updateGridOptions", _instanceId, new
            {
                Columns,
                RowHeight,
                Gap,
                AllowDrag = AllowDrag && Editable,
                AllowResize = AllowResize && Editable,
                Editable,
                Compact,
                ShowGridGuide,
                _mediumBreakpoint = MediumBreakpoint,
                _smallBreakpoint = SmallBreakpoint,
                _mediumColumns = EffectiveCellWidth > 0 ? Columns : MediumColumns,
                _smallColumns = EffectiveCellWidth > 0 ? Columns : SmallColumns
            });
        }
        catch (Exception ex) when (ex is JSDisconnectedException or TaskCanceledException or ObjectDisposedException) { }
    }

    private void SyncContextParameters()
    {
        _context.Columns = Columns;
        _context.RowHeight = RowHeight;
        _context.Gap = Gap;
        _context.AllowDrag = AllowDrag;
        _context.AllowResize = AllowResize;
        _context.Editable = Editable;
        _context.Compact = Compact;
    }

    private void HandleContextStateChanged()
    {
        // The context may raise the change off the renderer's sync context, so the work is sent
        // back to it; the task is not awaited and its errors go nowhere.
        _ = InvokeAsync(async () =>
        {
            // Read before the await below: the JS callback clears the flag as soon as Notify returns.
            var insideCompact = _insideCompact;
            if (StateChanged.HasDelegate && State != null)
            {
                // The same State object is passed back; the binding parent gets notified about
                // changes made in place.
                await StateChanged.InvokeAsync(State);
            }
            // Flag compaction so OnAfterRenderAsync calls requestCompact.
            // Skip during JS callbacks — those already handle compaction.
            if (!insideCompact)
            {
                _compactRequested = true;
            }
            StateHasChanged();
        });
    }

    private bool _compactRequested;
    private bool _insideCompact;

    private async Task InitializeJsAsync()
    {
        if (_jsInitialized) return;

        try
        {
            // Reuse existing module reference (e.g. Loading → Content transition reuses skeleton container)
            if (_jsModule == null)
            {
                // The module import runs once and is kept across loading cycles; only the grid
                // instance inside it is torn down and created again.
                _jsModule = await JS.InvokeAsync<IJSObjectReference>("import",
                    "./_content/TorbeMex.Components/js/dashboard-grid.js");
            }
            else
            {
                // Dispose the grid on the existing module before re-initializing
                try
                {
                    await _jsModule.InvokeVoidAsync("disposeDashboardGrid", _instanceId);
                }
                catch { }
            }

            // Dispose previous DotNetObjectReference before creating a new one
            _dotNetRef?.Dispose();
            _dotNetRef = DotNetObjectReference.Create(this);

            await _jsModule.InvokeVoidAsync("initializeDashboardGrid", _dotNetRef, _instanceId, new
            {
                Columns,
                RowHeight,
                Gap,
                AllowDrag = AllowDrag && Editable,
                AllowResize = AllowResize && Editable,
                Editable,
                Compact,
                ShowGridGuide,
                _mediumBreakpoint = MediumBreakpoint,
                _smallBreakpoint = SmallBreakpoint,
                _mediumColumns = EffectiveCellWidth > 0 ? Columns : MediumColumns,
                _smallColumns = EffectiveCellWidth > 0 ? Columns : SmallColumns
            });
            _jsInitialized = true;
        }
        catch (Exception ex) when (ex is JSDisconnectedException or TaskCanceledException or ObjectDisposedException or InvalidOperationException) { }
    }

    /// <summary>Gets the current dashboard configuration as a serializable object.</summary>
    public DashboardConfig GetConfig()
    {
        // Only the active breakpoint's layout is exported; layouts for the other breakpoints are
        // not in the result.
        var layout = _context.State.GetActiveLayout();
        var widgets = new List<DashboardWidgetConfig>(layout.Positions.Count);
        foreach (var p in layout.Positions)
        {
            widgets.Add(new DashboardWidgetConfig
            {
                WidgetId = p.WidgetId,
                Column = p.Column,
                Row = p.Row,
                ColumnSpan = p.ColumnSpan,
                RowSpan = p.RowSpan
            });
        }
        return new DashboardConfig
        {
            Columns = Columns,
            RowHeight = RowHeight,
            Gap = Gap,
            MaxRows = MaxRows,
            MediumColumns = MediumColumns,
            SmallColumns = SmallColumns,
            MediumBreakpoint = MediumBreakpoint,
            SmallBreakpoint = SmallBreakpoint,
            Widgets = widgets
        };
    }

    public async ValueTask DisposeAsync()
    {
        // Set first so JS callbacks arriving while disposal awaits return at once.
        _disposed = true;
        _context.OnStateChanged -= HandleContextStateChanged;

        // Without set-up the module may exist without a grid instance; it is then never disposed
        // here.
        if (_jsModule != null && _jsInitialized)
        {
            try
            {
                await _jsModule.InvokeVoidAsync("disposeDashboardGrid", _instanceId);
            }
            catch { }

            try
            {
                await _jsModule.DisposeAsync();
            }
            catch (Exception ex) when (ex is JSDisconnectedException or TaskCanceledException or ObjectDisposedException) { }
        }

        // Disposed last, after the JS grid is torn down, so JS no longer holds a live reference
        // back to this component.
        _dotNetRef?.Dispose();
    }

    /// <summary>DTO for JS reflow to .NET via JSInterop.</summary>
    public sealed class LayoutChangeDto
    {
        /// <summary>
        /// Property names must match the object JS sends; Col and Row are 1-based grid lines like
        /// WidgetPosition.
        /// </summary>
        public string Id { get; set; } = string.Empty;
        public int Col { get; set; }
        public int Row { get; set; }
    }

    /// <summary>DTO for compacted positions from JS to .NET via JSInterop.</summary>
    public sealed class PositionDto
    {
        public string WidgetId { get; set; } = string.Empty;
        public int Col { get; set; }
        public int Row { get; set; }
        public int ColSpan { get; set; }
        public int RowSpan { get; set; }
    }

    /// <summary>Serializable dashboard grid configuration for JSON import/export.</summary>
    public sealed class DashboardConfig
    {
        public int Columns { get; set; }
        public int RowHeight { get; set; }
        public int Gap { get; set; }
        public int MaxRows { get; set; }
        public int MediumColumns { get; set; }
        public int SmallColumns { get; set; }
        public int MediumBreakpoint { get; set; }
        public int SmallBreakpoint { get; set; }
        public List<DashboardWidgetConfig> Widgets { get; set; } = new();
    }

    /// <summary>Per-widget position data for config export/import.</summary>
    public sealed class DashboardWidgetConfig
    {
        public string WidgetId { get; set; } = string.Empty;
        public int Column { get; set; }
        public int Row { get; set; }
        public int ColumnSpan { get; set; }
        public int RowSpan { get; set; }
    }
}
