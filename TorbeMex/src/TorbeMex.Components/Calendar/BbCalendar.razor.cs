/*
 * Renders a one-month date picker as a hand-built Blazor render tree: a header with previous and
 * next buttons around either month and year dropdowns or a plain caption, then a 7-column grid of
 * day buttons. The displayed month (`_displayDate`), the keyboard focus target (`_focusedDate`)
 * and the bound `Selected` value are the shared state. `OnParametersSet` copies parent-driven
 * `Selected` changes into that state and clears the cached header names and weeks, and
 * `ShouldRender` compares snapshot fields so unchanged renders are skipped. After the first render
 * a JS module is imported to block browser defaults on the handled keys. The key handlers move
 * `_focusedDate`, re-render and focus the day button by its id through the same module, and
 * `SelectDate` raises `SelectedChanged` and then `OnSelect`.
 */
using TorbeMex.Components.Localization;
using TorbeMex.Icons.Lucide.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace TorbeMex.Components;

/// <summary>
/// A date picker calendar component.
/// </summary>
public class BbCalendar : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Prefix for every day button id built by `GetDayId`. Each instance gets its own Guid, so two
    /// calendars on one page produce different ids and `focusElement` reaches the right button.
    /// </summary>
    private readonly string _calendarId = $"calendar-{Guid.NewGuid():N}";
    /// <summary>
    /// Only the year and month of this value decide which grid is shown. The day part may be the
    /// selected day or 1. Writes from the class go through `DisplayDate` so that the week cache is
    /// dropped when the month changes.
    /// </summary>
    private DateTime _displayDate;
    /// <summary>
    /// The last `Selected` value seen in `OnParametersSet`. It tells a parent-driven change apart
    /// from a re-render that passes the same value.
    /// </summary>
    private DateTime? _previousSelected;
    /// <summary>
    /// Loaded on first use and then shared by the `preventKeys` and `focusElement` calls. It stays
    /// null until an import succeeds and is released in `DisposeAsync`.
    /// </summary>
    private IJSObjectReference? _elementUtilsModule;
    /// <summary>
    /// Filled by the element reference capture on the table, so it is only valid after a render.
    /// For that reason `preventKeys` is called from `OnAfterRenderAsync`.
    /// </summary>
    private ElementReference _gridRef;
    /// <summary>
    /// Culture snapshot used for month names, day names and the default first day of the week. It
    /// is refreshed in `OnInitialized` and in `OnParametersSet` when the current culture's name
    /// changes.
    /// </summary>
    private System.Globalization.CultureInfo _resolvedCulture =
        System.Globalization.CultureInfo.CurrentCulture;

    /// <summary>
    /// Supplies the aria labels of the two navigation buttons from the keys used in
    /// `BuildRenderTree`.
    /// </summary>
    [Inject] private IBbLocalizer Localizer { get; set; } = default!;

    /// <summary>
    /// Gets or sets whether to show days from the previous and next months.
    /// </summary>
    [Parameter]
    public bool ShowOutsideDays { get; set; } = true;

    /// <summary>
    /// Gets or sets whether to show month and year dropdown selectors.
    /// </summary>
    [Parameter]
    public bool ShowMonthYearDropdowns { get; set; } = true;

    /// <summary>
    /// Used only to import the element-utils module.
    /// </summary>
    [Inject] private IJSRuntime JS { get; set; } = default!;

    /// <summary>
    /// Gets or sets the currently selected date.
    /// </summary>
    [Parameter]
    public DateTime? Selected { get; set; }

    /// <summary>
    /// Gets or sets the callback invoked when the selected date changes.
    /// </summary>
    [Parameter]
    public EventCallback<DateTime?> SelectedChanged { get; set; }

    /// <summary>
    /// Gets or sets the selection mode.
    /// </summary>
    [Parameter]
    public CalendarMode Mode { get; set; }

    /// <summary>
    /// Gets or sets the minimum selectable date.
    /// </summary>
    [Parameter]
    public DateTime? MinDate { get; set; }

    /// <summary>
    /// Gets or sets the maximum selectable date.
    /// </summary>
    [Parameter]
    public DateTime? MaxDate { get; set; }

    /// <summary>
    /// Gets or sets a function to determine if a specific date should be disabled.
    /// </summary>
    [Parameter]
    public Func<DateTime, bool>? DisabledDates { get; set; }

    /// <summary>
    /// Gets or sets the first day of the week. When null, uses the current culture's first day of the week.
    /// </summary>
    [Parameter]
    public DayOfWeek? FirstDayOfWeek { get; set; }

    /// <summary>
    /// An explicit `FirstDayOfWeek` wins over the culture. For example, null under a culture whose
    /// week starts on Monday gives Monday. The header names, the grid start and the cache check in
    /// `OnParametersSet` all read this value.
    /// </summary>
    private DayOfWeek EffectiveFirstDayOfWeek =>
        FirstDayOfWeek ?? _resolvedCulture.DateTimeFormat.FirstDayOfWeek;

    /// <summary>
    /// Gets or sets custom month names.
    /// </summary>
    [Parameter]
    public string[]? MonthNames { get; set; }

    /// <summary>
    /// Gets or sets custom day name abbreviations.
    /// </summary>
    [Parameter]
    public string[]? CustomDayNames { get; set; }

    /// <summary>
    /// Gets or sets whether to automatically focus the active day button after the first render.
    /// </summary>
    [Parameter]
    public bool AutoFocus { get; set; }

    /// <summary>
    /// Gets or sets the CSS class for the calendar container.
    /// </summary>
    [Parameter]
    public string? Class { get; set; }

    /// <summary>
    /// Gets or sets the CSS class for day buttons.
    /// </summary>
    [Parameter]
    public string? DayClass { get; set; }

    /// <summary>
    /// Gets or sets a function to determine the CSS class for individual days.
    /// </summary>
    [Parameter]
    public Func<DateTime, string?>? DayClassFunc { get; set; }

    /// <summary>
    /// Gets or sets a template for custom day rendering.
    /// </summary>
    [Parameter]
    public RenderFragment<CalendarDayContext>? DayTemplate { get; set; }

    /// <summary>
    /// Gets or sets the CSS class for day cells.
    /// </summary>
    [Parameter]
    public string? CellClass { get; set; }

    /// <summary>
    /// Gets or sets additional attributes to be applied to the calendar container.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Gets or sets the callback invoked when a date is selected.
    /// </summary>
    [Parameter]
    public EventCallback<DateTime> OnSelect { get; set; }

    private const string NavButtonClasses = "h-7 w-7 bg-transparent p-0 opacity-50 hover:opacity-100";

    private const string SelectTriggerClasses =
        "h-8 border-0 bg-transparent px-2 text-sm font-medium hover:bg-accent focus:ring-0 focus:ring-offset-0";

    /// <summary>
    /// The sequence numbers are fixed literals because Blazor diffs the tree by them. They must
    /// stay constant for each source position, and loops reuse the same numbers on every pass.
    /// Renumbering or computing them would break diffing of the existing DOM.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // `AdditionalAttributes` are added after `class`. Under Blazor's rule that later
        // attributes win, a `class` entry in them replaces `CssClass`.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", CssClass);
        builder.AddMultipleAttributes(2, AdditionalAttributes);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "flex flex-col space-y-4 sm:flex-row sm:space-x-4 sm:space-y-0");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "space-y-4");

        // Header: previous button, month/year caption, next button
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "flex items-center justify-between pt-1");

        // Previous-month button. An `EventCallback` created with this component as receiver
        // re-renders the component after `PreviousMonth` runs, and `ShouldRender` passes it
        // because `_displayDate` changed.
        builder.OpenComponent<BbButton>(9);
        builder.AddComponentParameter(10, "Variant", ButtonVariant.Outline);
        builder.AddComponentParameter(11, "Size", ButtonSize.Icon);
        builder.AddComponentParameter(12, "Class", NavButtonClasses);
        builder.AddComponentParameter(13, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, PreviousMonth));
        builder.AddComponentParameter(14, "AriaLabel", Localizer["Calendar.GoToPreviousMonth"]);
        // `ChildContent` is a `RenderFragment`, so it is passed with `AddAttribute`. The lambda
        // gets its own builder, named `icon` here.
        builder.AddAttribute(15, "ChildContent", (RenderFragment)(icon =>
        {
            icon.OpenComponent<LucideIcon>(16);
            icon.AddComponentParameter(17, "Name", "chevron-left");
            icon.AddComponentParameter(18, "Class", "h-4 w-4");
            icon.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "flex items-center gap-1");
        // Dropdowns let the user jump to any month or year; the plain caption only shows the
        // current month and year.
        if (ShowMonthYearDropdowns)
        {
            // Month select bound to the displayed month number, 1 to 12. Picking a value calls
            // `OnMonthChanged`, which moves to day 1 of that month.
            builder.OpenComponent<BbSelect<int>>(22);
            builder.AddComponentParameter(23, "Value", DisplayDate.Month);
            builder.AddComponentParameter(24, "ValueChanged", EventCallback.Factory.Create<int>(this, OnMonthChanged));
            builder.AddComponentParameter(25, "Class", "w-[120px]");
            builder.AddAttribute(26, "ChildContent", (RenderFragment)(select =>
            {
                select.OpenComponent<BbSelectTrigger<int>>(27);
                select.AddComponentParameter(28, "Class", SelectTriggerClasses);
                select.AddAttribute(29, "ChildContent", (RenderFragment)(trigger =>
                {
                    trigger.OpenElement(30, "span");
                    // Uses `GetMonthName`, so custom `MonthNames` appear in the trigger as well as
                    // in the list.
                    trigger.AddContent(31, GetMonthName(DisplayDate.Month));
                    trigger.CloseElement();
                }));
                select.CloseComponent();

                select.OpenComponent<BbSelectContent<int>>(33);
                select.AddAttribute(34, "ChildContent", (RenderFragment)(content =>
                {
                    // `GetMonths` yields the pairs 1 to 12 in order. Each item reuses sequence
                    // numbers 35 to 39 on every pass.
                    foreach (var (value, name) in GetMonths())
                    {
                        content.OpenComponent<BbSelectItem<int>>(35);
                        content.AddComponentParameter(36, "Value", value);
                        content.AddComponentParameter(37, "Text", name);
                        content.AddAttribute(38, "ChildContent", (RenderFragment)(item => item.AddContent(39, name)));
                        content.CloseComponent();
                    }
                }));
                select.CloseComponent();
            }));
            builder.CloseComponent();

            // Year select, whose choices come from `GetYears`: the `MinDate` to `MaxDate` years,
            // or 50 years on either side of the current year when a bound is null.
            builder.OpenComponent<BbSelect<int>>(40);
            builder.AddComponentParameter(41, "Value", DisplayDate.Year);
            builder.AddComponentParameter(42, "ValueChanged", EventCallback.Factory.Create<int>(this, OnYearChanged));
            builder.AddComponentParameter(43, "Class", "w-[100px]");
            builder.AddAttribute(44, "ChildContent", (RenderFragment)(select =>
            {
                select.OpenComponent<BbSelectTrigger<int>>(45);
                select.AddComponentParameter(46, "Class", SelectTriggerClasses);
                select.AddAttribute(47, "ChildContent", (RenderFragment)(trigger =>
                {
                    trigger.OpenElement(48, "span");
                    trigger.AddContent(49, DisplayDate.Year);
                    trigger.CloseElement();
                }));
                select.CloseComponent();

                select.OpenComponent<BbSelectContent<int>>(51);
                select.AddAttribute(52, "ChildContent", (RenderFragment)(content =>
                {
                    foreach (var year in GetYears())
                    {
                        content.OpenComponent<BbSelectItem<int>>(53);
                        content.AddComponentParameter(54, "Value", year);
                        content.AddComponentParameter(55, "Text", year.ToString());
                        content.AddAttribute(56, "ChildContent", (RenderFragment)(item => item.AddContent(57, year)));
                        content.CloseComponent();
                    }
                }));
                select.CloseComponent();
            }));
            builder.CloseComponent();
        }
        else
        {
            // Caption without dropdowns: the month name, a space, then the year number.
            builder.OpenElement(58, "span");
            builder.AddAttribute(59, "class", "text-sm font-medium");
            builder.AddContent(60, GetMonthName(DisplayDate.Month));
            builder.AddContent(61, " ");
            builder.AddContent(62, DisplayDate.Year);
            builder.CloseElement();
        }
        builder.CloseElement();

        // Next-month button, built like the previous one but bound to `NextMonth`.
        builder.OpenComponent<BbButton>(64);
        builder.AddComponentParameter(65, "Variant", ButtonVariant.Outline);
        builder.AddComponentParameter(66, "Size", ButtonSize.Icon);
        builder.AddComponentParameter(67, "Class", NavButtonClasses);
        builder.AddComponentParameter(68, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, NextMonth));
        builder.AddComponentParameter(69, "AriaLabel", Localizer["Calendar.GoToNextMonth"]);
        builder.AddAttribute(70, "ChildContent", (RenderFragment)(icon =>
        {
            icon.OpenComponent<LucideIcon>(71);
            icon.AddComponentParameter(72, "Name", "chevron-right");
            icon.AddComponentParameter(73, "Class", "h-4 w-4");
            icon.CloseComponent();
        }));
        builder.CloseComponent();

        builder.CloseElement();

        // Day grid
        builder.OpenElement(75, "table");
        // Key handling sits on the table instead of on each button. A keydown on the focused day
        // button bubbles up here.
        builder.AddAttribute(76, "class", "w-full border-collapse space-y-1");
        builder.AddAttribute(77, "role", "grid");
        builder.AddAttribute(78, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
        // The keys HandleKeyDown acts on lose their browser default through the script set up after
        // the first render; the others, such as Tab, keep theirs.
        builder.AddElementReferenceCapture(79, element => _gridRef = element);

        builder.OpenElement(80, "thead");
        builder.OpenElement(81, "tr");
        builder.AddAttribute(82, "class", "flex");
        // Seven header cells, already rotated to start on `EffectiveFirstDayOfWeek` and cached
        // until `OnParametersSet` clears them.
        foreach (var dayName in DayNames)
        {
            builder.OpenElement(83, "th");
            builder.AddAttribute(84, "scope", "col");
            builder.AddAttribute(85, "class", "text-muted-foreground rounded-md w-9 font-normal text-[0.8rem]");
            builder.AddContent(86, dayName);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(88, "tbody");
        // Five or six rows of seven entries each, from the week cache. A null entry is an outside
        // day hidden because `ShowOutsideDays` is false.
        foreach (var week in GetWeeksInMonth())
        {
            builder.OpenElement(89, "tr");
            builder.AddAttribute(90, "class", "flex w-full mt-2");
            foreach (var day in week)
            {
                // Compares only the date parts, so a `Selected` value that carries a time still
                // marks its day.
                var isSelected = day.HasValue && Selected.HasValue && day.Value.Date == Selected.Value.Date;
                // True only for the leading and trailing days from neighbouring months. It is
                // false for null entries.
                var isOutside = day.HasValue && (day.Value.Month != DisplayDate.Month || day.Value.Year != DisplayDate.Year);
                var isDisabled = day.HasValue && IsDisabled(day.Value);
                // The single focused day is the only button with `tabindex` 0, so Tab enters the
                // grid on it and arrow keys move from it.
                var isFocused = day.HasValue && _focusedDate.HasValue && day.Value.Date == _focusedDate.Value.Date;

                builder.OpenElement(91, "td");
                builder.AddAttribute(92, "class", GetCellClasses(day, isSelected));
                builder.AddAttribute(93, "role", "gridcell");
                builder.AddAttribute(94, "aria-selected", isSelected);
                // Null entries leave an empty cell with no button.
                if (day.HasValue)
                {
                    var date = day.Value;
                    builder.OpenElement(95, "button");
                    builder.AddAttribute(96, "type", "button");
                    // `FocusCurrentButton` finds the button by this same id.
                    builder.AddAttribute(97, "id", GetDayId(date));
                    builder.AddAttribute(98, "class", GetDayClasses(date, isSelected, isDisabled, isFocused, isOutside));
                    // Blazor leaves out a bool attribute that is false, so only disabled days
                    // carry the `disabled` attribute.
                    builder.AddAttribute(99, "disabled", isDisabled);
                    builder.AddAttribute(100, "tabindex", isFocused ? 0 : -1);
                    // `date` is declared inside the loop, so each lambda captures its own day and
                    // not the last one of the loop.
                    builder.AddAttribute(101, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectDate(date)));
                    // The click stops at the day button and does not reach handlers on ancestor
                    // elements.
                    builder.AddEventStopPropagationAttribute(102, "onclick", true);
                    // Focus that arrives by mouse or Tab also moves `_focusedDate`, so later arrow
                    // keys start from the day the browser focused.
                    builder.AddAttribute(103, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, () => HandleDayFocus(date)));
                    if (DayTemplate != null)
                    {
                        // The template gets the same flags used for styling. `IsToday` compares
                        // against the local `DateTime.Today`.
                        builder.AddContent(104, DayTemplate(new CalendarDayContext
                        {
                            Date = date,
                            IsSelected = isSelected,
                            IsDisabled = isDisabled,
                            IsOutsideMonth = isOutside,
                            IsToday = date.Date == DateTime.Today
                        }));
                    }
                    else
                    {
                        // Without a template the button shows only the day-of-month number.
                        builder.AddContent(105, date.Day);
                    }
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();

        // Closes the table and then the three wrapper divs, in reverse of the order they were
        // opened.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Runs before the first `OnParametersSet`. Setting `_previousSelected` here means the initial
    /// `Selected` value is not treated as a change.
    /// </summary>
    protected override void OnInitialized()
    {
        _resolvedCulture = System.Globalization.CultureInfo.CurrentCulture;
        // Goes through the backing field, not the property; the week cache is still null at this
        // point.
        _displayDate = Selected ?? DateTime.Today;
        _previousSelected = Selected;
        InitializeFocusedDate();
    }

    // Cached rendering metadata — invalidated only when inputs change
    private DayOfWeek _cachedFirstDayOfWeek;
    /// <summary>
    /// Starts as false while `ShowOutsideDays` defaults to true, so the first `OnParametersSet`
    /// sees a difference; the caches are empty then anyway.
    /// </summary>
    private bool _cachedShowOutsideDays;
    private string[]? _cachedDayNames;
    /// <summary>
    /// Compared by reference, so only a different array instance clears the cached header names.
    /// Changing elements of the same array keeps the old cached names.
    /// </summary>
    private string[]? _cachedCustomDayNames;
    /// <summary>
    /// The weeks depend only on the displayed month, the first day of the week and
    /// `ShowOutsideDays`. Disabled, selected and focused state are worked out on every render and
    /// are not cached.
    /// </summary>
    private List<List<DateTime?>>? _cachedWeeks;

    /// <summary>
    /// The setter keeps the week cache when only the day part changes, as it does when `Selected`
    /// moves within the shown month.
    /// </summary>
    private DateTime DisplayDate
    {
        get => _displayDate;
        set
        {
            if (_displayDate.Year != value.Year || _displayDate.Month != value.Month)
            {
                _cachedWeeks = null; // month changed, must rebuild
            }

            _displayDate = value;
        }
    }

    /// <summary>
    /// Runs each time the parent renders. The flag makes the next `ShouldRender` return true
    /// regardless of which values changed.
    /// </summary>
    protected override void OnParametersSet()
    {
        _parametersChanged = true;

        // Check if Selected parameter changed externally
        if (Selected != _previousSelected)
        {
            // When `Selected` becomes null, the display and focus stay where they were.
            _previousSelected = Selected;
            if (Selected.HasValue)
            {
                // Both the displayed month and the roving focus follow a new `Selected` value from
                // the parent.
                DisplayDate = Selected.Value;
                _focusedDate = Selected.Value;
            }
        }

        // Invalidate caches when culture, first day, or outside-days change
        var currentCulture = System.Globalization.CultureInfo.CurrentCulture;
        // Caches are kept when the current culture is a different instance with the same name.
        // Only a change of name replaces `_resolvedCulture`.
        if (!ReferenceEquals(_resolvedCulture, currentCulture) &&
            _resolvedCulture.Name != currentCulture.Name)
        {
            _resolvedCulture = currentCulture;
            _cachedDayNames = null;
            _cachedWeeks = null;
        }

        // For example, setting `FirstDayOfWeek` to Monday under a culture whose week starts on
        // Sunday rebuilds both the header and the grid.
        if (_cachedFirstDayOfWeek != EffectiveFirstDayOfWeek)
        {
            _cachedFirstDayOfWeek = EffectiveFirstDayOfWeek;
            _cachedDayNames = null;
            _cachedWeeks = null;
        }

        // Outside days change which grid entries are null, so only the week cache is cleared.
        if (_cachedShowOutsideDays != ShowOutsideDays)
        {
            _cachedShowOutsideDays = ShowOutsideDays;
            _cachedWeeks = null;
        }

        // Another custom day-name array gives other header names.
        if (!ReferenceEquals(_cachedCustomDayNames, CustomDayNames))
        {
            // Remembering the instance means the cache is cleared once per new array, not on every
            // parameter pass.
            _cachedCustomDayNames = CustomDayNames;
            _cachedDayNames = null;
        }
    }

    /// <summary>
    /// The first render is the earliest point where `_gridRef` holds the table.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            try
            {
                // `??=` reuses a module that `FocusCurrentButton` may already have loaded.
                _elementUtilsModule ??= await JS.InvokeAsync<IJSObjectReference>(
                    "import", "./_content/TorbeMex.Primitives/js/primitives/element-utils.js");
                // Passes the same `HandledKeys` array that `HandleKeyDown` filters on, so the keys
                // with suppressed defaults are exactly the keys that are handled.
                await _elementUtilsModule.InvokeVoidAsync("preventKeys", _gridRef, HandledKeys);
            }
            catch
            {
                // Without the script every key keeps its browser default
            }
        }

        // Runs after the module setup, so `FocusCurrentButton` can reuse the module loaded above.
        if (firstRender && AutoFocus)
        {
            await FocusActiveDayAsync();
        }
    }

    /// <summary>
    /// Focuses the active day button, falling back to the first enabled day of the displayed month.
    /// </summary>
    public async Task FocusActiveDayAsync()
    {
        if (!_focusedDate.HasValue)
        {
            // If no date is focused yet, focus the first enabled day
            _focusedDate = GetFirstEnabledDayOfMonth();
        }

        await FocusCurrentButton();
    }

    /// <summary>
    /// Called whenever the displayed month changes through the header controls. The priority is
    /// `Selected` when it lies in the displayed month, then today when it lies there, then the
    /// first enabled day. Only the fallback consults `IsDisabled`.
    /// </summary>
    private void InitializeFocusedDate()
    {
        // Try to focus selected date, then today, then first enabled day
        if (Selected.HasValue && Selected.Value.Month == DisplayDate.Month && Selected.Value.Year == DisplayDate.Year)
        {
            _focusedDate = Selected.Value.Date;
        }
        else if (DateTime.Today.Month == DisplayDate.Month && DateTime.Today.Year == DisplayDate.Year)
        {
            _focusedDate = DateTime.Today;
        }
        else
        {
            _focusedDate = GetFirstEnabledDayOfMonth();
        }
    }

    /// <summary>
    /// Scans forward from day 1. If every day is disabled, it still returns day 1, so callers
    /// always get a date in the displayed month.
    /// </summary>
    private DateTime GetFirstEnabledDayOfMonth()
    {
        var firstDay = new DateTime(DisplayDate.Year, DisplayDate.Month, 1);
        // The first of the next month minus one day gives the last day. For example, month 2 of a
        // leap year gives day 29.
        var lastDay = firstDay.AddMonths(1).AddDays(-1);

        // Find first non-disabled day
        var current = firstDay;
        while (current <= lastDay && IsDisabled(current))
        {
            current = current.AddDays(1);
        }

        return current <= lastDay ? current : new DateTime(DisplayDate.Year, DisplayDate.Month, 1);
    }

    /// <summary>
    /// Mirror of `GetFirstEnabledDayOfMonth` that scans back from the last day. If every day is
    /// disabled, it returns the last day.
    /// </summary>
    private DateTime GetLastEnabledDayOfMonth()
    {
        var lastDay = new DateTime(DisplayDate.Year, DisplayDate.Month, 1)
            .AddMonths(1).AddDays(-1);
        var firstDay = new DateTime(DisplayDate.Year, DisplayDate.Month, 1);

        // Find last non-disabled day
        var current = lastDay;
        while (current >= firstDay && IsDisabled(current))
        {
            current = current.AddDays(-1);
        }

        return current >= firstDay ? current : new DateTime(DisplayDate.Year, DisplayDate.Month, 1).AddMonths(1).AddDays(-1);
    }

    /// <summary>
    /// Built on first read after `OnParametersSet` clears the cache.
    /// </summary>
    private string[] DayNames => _cachedDayNames ??= BuildDayNames();

    /// <summary>
    /// Custom names are used only when there are exactly 7, indexed Sunday-first like `DayOfWeek`.
    /// For example, with a Monday start (1), entry 0 is `CustomDayNames[1]` and entry 6 wraps to
    /// `CustomDayNames[0]`. Any other length falls back to the culture.
    /// </summary>
    private string[] BuildDayNames()
    {
        if (CustomDayNames is { Length: 7 })
        {
            var first = (int)EffectiveFirstDayOfWeek;
            var custom = new string[7];
            for (var i = 0; i < 7; i++)
            {
                custom[i] = CustomDayNames[(first + i) % 7];
            }

            return custom;
        }

        // Use the culture's abbreviated day names, rotated to the correct week start
        var abbreviated = _resolvedCulture.DateTimeFormat.AbbreviatedDayNames;
        var startIndex = (int)EffectiveFirstDayOfWeek;
        var result = new string[7];
        for (var i = 0; i < 7; i++)
        {
            result[i] = abbreviated[(startIndex + i) % 7];
        }

        return result;
    }

    /// <summary>
    /// `AddMonths` clamps the day; from day 31 into a 30-day month the result is day 30. Only the
    /// month matters to the grid, and the focus is chosen again for the new month.
    /// </summary>
    private void PreviousMonth()
    {
        DisplayDate = DisplayDate.AddMonths(-1);
        InitializeFocusedDate();
    }

    private void NextMonth()
    {
        DisplayDate = DisplayDate.AddMonths(1);
        InitializeFocusedDate();
    }

    /// <summary>
    /// Resetting to day 1 keeps the `DateTime` constructor valid. Keeping day 31 while choosing
    /// month 2 would throw.
    /// </summary>
    private void OnMonthChanged(int month)
    {
        DisplayDate = new DateTime(DisplayDate.Year, month, 1);
        InitializeFocusedDate();
    }

    /// <summary>
    /// Day 1 keeps the constructor valid here too, for example when the displayed day is 29 in
    /// month 2 and the chosen year is not a leap year.
    /// </summary>
    private void OnYearChanged(int year)
    {
        DisplayDate = new DateTime(year, DisplayDate.Month, 1);
        InitializeFocusedDate();
    }

    /// <summary>
    /// The keys HandleKeyDown acts on.
    /// </summary>
    private static readonly string[] HandledKeys =
        ["ArrowLeft", "ArrowDown", "ArrowRight", "ArrowUp", "Home", "End", "PageUp", "PageDown", "Enter", " "];

    /// <summary>
    /// The same date always gives the same id, for example the instance prefix, `-day-`, then eight
    /// digits. Rendering and focusing both call this method, so the two always agree.
    /// </summary>
    private string GetDayId(DateTime date)
    {
        return $"{_calendarId}-day-{date:yyyyMMdd}";
    }

    /// <summary>
    /// Any other key returns early and leaves `_isKeyboardNavigating` unchanged. A handled key sets
    /// it, which turns on the focus ring in `GetDayClasses`.
    /// </summary>
    private async Task HandleKeyDown(KeyboardEventArgs e)
    {
        if (!HandledKeys.Contains(e.Key))
        {
            return;
        }

        _isKeyboardNavigating = true;

        switch (e.Key)
        {
            case "ArrowLeft":
                await NavigateDay(-1);
                break;
            case "ArrowRight":
                await NavigateDay(+1);
                break;
            case "ArrowUp":
                await NavigateDay(-7);
                break;
            case "ArrowDown":
                await NavigateDay(+7);
                break;
            case "Home":
                await NavigateToFirstOfMonth();
                break;
            case "End":
                await NavigateToLastOfMonth();
                break;
            case "PageUp":
                // Shift with PageUp or PageDown moves by a whole year (12 months).
                await NavigateMonth(e.ShiftKey ? -12 : -1);
                break;
            case "PageDown":
                await NavigateMonth(e.ShiftKey ? +12 : +1);
                break;
            case "Enter":
            case " ":
                await SelectFocusedDate();
                break;
        }
    }

    /// <summary>
    /// Starts from the focused day, else `Selected`, else today. It steps over disabled days in the
    /// direction of travel, at most 365 of them. For example, ArrowRight from a Friday with the
    /// weekend disabled by `DisabledDates` skips 2 days and lands on Monday. If the result is still
    /// disabled or outside `MinDate`/`MaxDate`, the method returns and focus stays put.
    /// </summary>
    private async Task NavigateDay(int days)
    {
        var current = _focusedDate ?? Selected ?? DateTime.Today;
        var newDate = current.AddDays(days);

        // Skip disabled dates (only if navigating within reason)
        var direction = days > 0 ? 1 : -1;
        // A day past `MaxDate` stays disabled for every later day, so the count is what ends the
        // loop there.
        var maxSkip = 365; // Prevent infinite loops
        var skipped = 0;

        while (IsDisabled(newDate) && skipped < maxSkip)
        {
            newDate = newDate.AddDays(direction);
            skipped++;
        }

        // Check bounds
        if (MinDate.HasValue && newDate < MinDate.Value.Date) return;
        // Bounds compare against the date part, matching `IsDisabled`.
        if (MaxDate.HasValue && newDate > MaxDate.Value.Date) return;
        if (IsDisabled(newDate)) return;

        // Navigate to new month if needed
        if (newDate.Month != DisplayDate.Month || newDate.Year != DisplayDate.Year)
        {
            // Moving to day 1 of the new month drops the week cache, so the target button exists
            // in the next render before it is focused.
            DisplayDate = new DateTime(newDate.Year, newDate.Month, 1);
        }

        _focusedDate = newDate;
        await FocusCurrentButton();
    }

    /// <summary>
    /// Home and End work within the displayed month, not within the current week row.
    /// </summary>
    private async Task NavigateToFirstOfMonth()
    {
        _focusedDate = GetFirstEnabledDayOfMonth();
        await FocusCurrentButton();
    }

    private async Task NavigateToLastOfMonth()
    {
        _focusedDate = GetLastEnabledDayOfMonth();
        await FocusCurrentButton();
    }

    /// <summary>
    /// Moves the displayed month regardless of `MinDate` and `MaxDate`; only the focused day is
    /// checked. The day number is kept but clamped: the 31st moving into a 30-day month becomes the
    /// 30th. If that day is disabled, the first enabled day of the month is focused instead.
    /// </summary>
    private async Task NavigateMonth(int months)
    {
        var current = _focusedDate ?? Selected ?? DateTime.Today;
        var newMonth = DisplayDate.AddMonths(months);
        DisplayDate = new DateTime(newMonth.Year, newMonth.Month, 1);

        // Try to focus the same day number
        var targetDay = Math.Min(current.Day, DateTime.DaysInMonth(newMonth.Year, newMonth.Month));
        var targetDate = new DateTime(newMonth.Year, newMonth.Month, targetDay);

        // If disabled, focus first enabled in the month
        if (IsDisabled(targetDate))
        {
            _focusedDate = GetFirstEnabledDayOfMonth();
        }
        else
        {
            _focusedDate = targetDate;
        }

        await FocusCurrentButton();
    }

    /// <summary>
    /// Enter and space select the focused day. A disabled focused day does nothing.
    /// </summary>
    private async Task SelectFocusedDate()
    {
        if (_focusedDate.HasValue && !IsDisabled(_focusedDate.Value))
        {
            await SelectDate(_focusedDate.Value);
        }
    }

    /// <summary>
    /// Returns at once when nothing is focused.
    /// </summary>
    private async Task FocusCurrentButton()
    {
        if (!_focusedDate.HasValue)
            return;

        // Queues a render so the focused button, possibly in a newly displayed month, gets its id
        // and `tabindex` 0. `Task.Yield` gives the renderer a chance to apply it before the script
        // looks the id up.
        StateHasChanged();
        await Task.Yield();

        try
        {
            var elementId = GetDayId(_focusedDate.Value);

            // Loads the module here when the first-render import did not happen or failed.
            _elementUtilsModule ??= await JS.InvokeAsync<IJSObjectReference>(
                "import", "./_content/TorbeMex.Primitives/js/primitives/element-utils.js");

            await _elementUtilsModule.InvokeVoidAsync("focusElement", elementId);
        }
        catch
        {
            // Ignore errors when focusing elements
        }
    }

    /// <summary>
    /// Only these three exceptions, which come from a gone connection or an already released
    /// module, are swallowed; any other exception propagates.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (_elementUtilsModule != null)
        {
            try
            {
                await _elementUtilsModule.DisposeAsync();
            }
            catch (JSDisconnectedException)
            {
                // Circuit disconnected, safe to ignore
            }
            catch (TaskCanceledException)
            {
                // Task was cancelled, safe to ignore
            }
            catch (ObjectDisposedException)
            {
                // Object already disposed, safe to ignore
            }
        }
    }

    /// <summary>
    /// No explicit `StateHasChanged` is needed here. The `EventCallback` re-renders the component,
    /// and `ShouldRender` sees the changed `_focusedDate` and moves `tabindex` 0.
    /// </summary>
    private void HandleDayFocus(DateTime date)
    {
        _focusedDate = date;
    }

    /// <summary>
    /// `month` is 1-based, so the custom array is read at `month - 1`. Custom names apply only when
    /// exactly 12 are given.
    /// </summary>
    private string GetMonthName(int month)
    {
        if (MonthNames is { Length: 12 })
        {
            return MonthNames[month - 1];
        }

        return _resolvedCulture.DateTimeFormat.GetMonthName(month);
    }

    private IEnumerable<(int value, string name)> GetMonths()
    {
        for (var i = 1; i <= 12; i++)
        {
            yield return (i, GetMonthName(i));
        }
    }

    /// <summary>
    /// With no bounds this yields 101 years centred on the current year. With only `MinDate` set,
    /// the range runs from that date's year to the current year plus 50. It is empty when
    /// `MinDate`'s year is after `MaxDate`'s year.
    /// </summary>
    private IEnumerable<int> GetYears()
    {
        var currentYear = DateTime.Today.Year;
        var startYear = MinDate?.Year ?? (currentYear - 50);
        var endYear = MaxDate?.Year ?? (currentYear + 50);

        for (var year = startYear; year <= endYear; year++)
        {
            yield return year;
        }
    }

    /// <summary>
    /// Disabled days are ignored. Clearing `_isKeyboardNavigating` removes the focus ring after a
    /// click or Enter.
    /// </summary>
    private async Task SelectDate(DateTime date)
    {
        if (IsDisabled(date)) return;

        _isKeyboardNavigating = false;
        _focusedDate = date;

        // Navigate to selected date's month if needed
        if (date.Month != DisplayDate.Month || date.Year != DisplayDate.Year)
        {
            DisplayDate = new DateTime(date.Year, date.Month, 1);
        }

        // Setting the parameter locally shows the selection before the parent responds.
        // `_previousSelected` is not updated, so when the parent passes this date back,
        // `OnParametersSet` treats it as a change and moves the display and focus to it.
        Selected = date;
        // `SelectedChanged` fires before `OnSelect`, so a two-way binding is already updated when
        // `OnSelect` handlers run.
        await SelectedChanged.InvokeAsync(date);
        await OnSelect.InvokeAsync(date);
    }

    /// <summary>
    /// The bounds use only the date part: with a `MaxDate` that carries a time, that day's midnight
    /// is not greater, so it stays enabled. `DisabledDates` is called after the bounds and only for
    /// dates inside them.
    /// </summary>
    private bool IsDisabled(DateTime date)
    {
        if (MinDate.HasValue && date < MinDate.Value.Date) return true;
        if (MaxDate.HasValue && date > MaxDate.Value.Date) return true;
        if (DisabledDates != null && DisabledDates(date)) return true;
        return false;
    }

    /// <summary>
    /// Returns the same list instance until a month, culture, first-day or outside-days change
    /// clears it.
    /// </summary>
    private List<List<DateTime?>> GetWeeksInMonth()
    {
        if (_cachedWeeks is not null)
        {
            return _cachedWeeks;
        }

        _cachedWeeks = BuildWeeksInMonth();
        return _cachedWeeks;
    }

    /// <summary>
    /// Steps back from day 1 to the week start. A month starting on Wednesday with a Sunday start
    /// begins 3 days earlier. It emits 7-day rows and stops after the first row that ends past the
    /// month once there are at least 5 rows. That gives 5 rows for a 28-day month that starts on
    /// the week start, and never more than 6, because 42 days cover any month plus 6 leading days.
    /// </summary>
    private List<List<DateTime?>> BuildWeeksInMonth()
    {
        var weeks = new List<List<DateTime?>>();
        var firstDay = new DateTime(DisplayDate.Year, DisplayDate.Month, 1);
        var lastDay = firstDay.AddMonths(1).AddDays(-1);

        // Find the start of the first week based on culture's first day of week
        var firstDayOfWeek = EffectiveFirstDayOfWeek;
        var startDate = firstDay;
        while (startDate.DayOfWeek != firstDayOfWeek)
        {
            startDate = startDate.AddDays(-1);
        }

        var currentDate = startDate;
        while (currentDate <= lastDay || weeks.Count < 6)
        {
            var week = new List<DateTime?>();

            for (int i = 0; i < 7; i++)
            {
                // Comparing only the month is enough, because the grid spans less than a year and
                // so never reaches the same month number of another year.
                if (currentDate.Month == DisplayDate.Month)
                {
                    week.Add(currentDate);
                }
                else if (ShowOutsideDays)
                {
                    week.Add(currentDate);
                }
                else
                {
                    week.Add(null);
                }

                currentDate = currentDate.AddDays(1);
            }

            weeks.Add(week);

            // Stop after the month ends and we have at least 5 weeks. Max is always 6.
            if (currentDate.Month != DisplayDate.Month && weeks.Count >= 5)
            {
                // Exits once the month has ended and 5 or more rows exist.
                break;
            }
        }

        return weeks;
    }

    /// <summary>
    /// The empty, selected and base class strings are mutually exclusive. `CellClass` is combined
    /// with `ClassNames.cn` only when it is non-empty.
    /// </summary>
    private string GetCellClasses(DateTime? day, bool isSelected)
    {
        var classes = !day.HasValue
            ? CellEmptyClasses
            : isSelected
                ? CellSelectedClasses
                : CellBaseClasses;

        return !string.IsNullOrEmpty(CellClass) ? ClassNames.cn(classes, CellClass) : classes;
    }

    private const string CellBaseClasses = "h-9 w-9 text-center text-sm p-0 relative";

    private const string CellSelectedClasses =
        "h-9 w-9 text-center text-sm p-0 relative [&:has([aria-selected])]:bg-accent first:[&:has([aria-selected])]:rounded-l-md last:[&:has([aria-selected])]:rounded-r-md";

    private const string CellEmptyClasses =
        "h-9 w-9 text-center text-sm p-0 relative text-muted-foreground opacity-50";

    /// <summary>
    /// The day class constants each repeat this base string in full, so a change to shared styling
    /// must be made in every one of them.
    /// </summary>
    private const string DayBaseClasses =
        "inline-flex h-9 w-9 items-center justify-center rounded-md text-sm font-normal ring-offset-background transition-colors focus-visible:outline-none focus-visible:ring-2 focus-visible:ring-ring focus-visible:ring-offset-2 disabled:pointer-events-none disabled:opacity-50 hover:bg-accent hover:text-accent-foreground";

    private const string DaySelectedClasses =
        "inline-flex h-9 w-9 items-center justify-center rounded-md text-sm font-normal ring-offset-background transition-colors focus-visible:outline-none focus-visible:ring-2 focus-visible:ring-ring focus-visible:ring-offset-2 disabled:pointer-events-none disabled:opacity-50 bg-primary text-primary-foreground hover:bg-primary hover:text-primary-foreground focus:bg-primary focus:text-primary-foreground";

    private const string DayTodayClasses =
        "inline-flex h-9 w-9 items-center justify-center rounded-md text-sm font-normal ring-offset-background transition-colors focus-visible:outline-none focus-visible:ring-2 focus-visible:ring-ring focus-visible:ring-offset-2 disabled:pointer-events-none disabled:opacity-50 hover:bg-accent hover:text-accent-foreground bg-accent text-accent-foreground";

    private const string DayDisabledClasses =
        "inline-flex h-9 w-9 items-center justify-center rounded-md text-sm font-normal ring-offset-background transition-colors focus-visible:outline-none focus-visible:ring-2 focus-visible:ring-ring focus-visible:ring-offset-2 disabled:pointer-events-none disabled:opacity-50 hover:bg-accent hover:text-accent-foreground text-muted-foreground opacity-50";

    private const string DayOutsideClasses =
        "inline-flex h-9 w-9 items-center justify-center rounded-md text-sm font-normal ring-offset-background transition-colors focus-visible:outline-none focus-visible:ring-2 focus-visible:ring-ring focus-visible:ring-offset-2 disabled:pointer-events-none disabled:opacity-50 hover:bg-accent hover:text-accent-foreground text-muted-foreground opacity-50";


    /// <summary>
    /// The priority is selected, then disabled, then outside, then today, then base. A disabled
    /// today therefore gets the disabled look. `DayClassFunc` runs for every day button on every
    /// render.
    /// </summary>
    private string GetDayClasses(DateTime date, bool isSelected, bool isDisabled, bool isFocused, bool isOutside)
    {
        var baseClasses = isSelected
            ? DaySelectedClasses
            : isDisabled
                ? DayDisabledClasses
                : isOutside
                    ? DayOutsideClasses
                    : date.Date == DateTime.Today
                        ? DayTodayClasses
                        : DayBaseClasses;

        // Add focus ring when focused
        if (isFocused && _isKeyboardNavigating && !isSelected)
        {
            // The extra ring appears only while navigating by keyboard and never on the selected
            // day.
            baseClasses = ClassNames.cn(baseClasses, "ring-2 ring-ring ring-offset-2");
        }

        var additionalClass = DayClassFunc?.Invoke(date);
        if (string.IsNullOrEmpty(DayClass) && string.IsNullOrEmpty(additionalClass))
        {
            // Skips `ClassNames.cn` when there is nothing to add.
            return baseClasses;
        }

        return ClassNames.cn(baseClasses, DayClass, additionalClass);
    }

    // Change tracking for ShouldRender
    private bool _parametersChanged;
    private DateTime? _lastSelected;
    private DateTime _lastDisplayDate;
    private DateTime? _lastMinDate;
    private DateTime? _lastMaxDate;
    private bool _lastShowMonthYearDropdowns;
    private DateTime? _lastFocusedDate;
    private bool _lastIsKeyboardNavigating;
    /// <summary>
    /// The roving focus target shared by rendering, the key handlers and `HandleDayFocus`. It may
    /// lie outside the displayed month after a parent change.
    /// </summary>
    private DateTime? _focusedDate;
    /// <summary>
    /// Set by any handled key and cleared by `SelectDate`. It only controls the focus ring.
    /// </summary>
    private bool _isKeyboardNavigating;

    /// <summary>
    /// Re-renders after any parameter pass and records a snapshot. Between parameter passes, only
    /// changes to the compared fields cause a render, such as a new displayed month, focus or
    /// keyboard flag from an event handler. A change to `DisabledDates` or `DayClassFunc` alone
    /// arrives through a parameter pass, so it is rendered by the first branch.
    /// </summary>
    protected override bool ShouldRender()
    {
        if (_parametersChanged)
        {
            _parametersChanged = false;
            _lastSelected = Selected;
            _lastDisplayDate = _displayDate;
            _lastMinDate = MinDate;
            _lastMaxDate = MaxDate;
            _lastShowMonthYearDropdowns = ShowMonthYearDropdowns;
            _lastFocusedDate = _focusedDate;
            _lastIsKeyboardNavigating = _isKeyboardNavigating;
            return true;
        }

        var selectedChanged = _lastSelected != Selected;
        var displayDateChanged = _lastDisplayDate != _displayDate;
        var minDateChanged = _lastMinDate != MinDate;
        var maxDateChanged = _lastMaxDate != MaxDate;
        var monthYearChanged = _lastShowMonthYearDropdowns != ShowMonthYearDropdowns;
        var focusedDateChanged = _lastFocusedDate != _focusedDate;
        var keyboardNavChanged = _lastIsKeyboardNavigating != _isKeyboardNavigating;

        if (selectedChanged || displayDateChanged || minDateChanged || maxDateChanged || monthYearChanged || focusedDateChanged || keyboardNavChanged)
        {
            _lastSelected = Selected;
            _lastDisplayDate = _displayDate;
            _lastMinDate = MinDate;
            _lastMaxDate = MaxDate;
            _lastShowMonthYearDropdowns = ShowMonthYearDropdowns;
            _lastFocusedDate = _focusedDate;
            _lastIsKeyboardNavigating = _isKeyboardNavigating;
            return true;
        }

        return false;
    }

    /// <summary>
    /// `p-3` padding combined with the caller's `Class` through `ClassNames.cn`.
    /// </summary>
    private string CssClass => ClassNames.cn(
        "p-3",
        Class
    );
}
