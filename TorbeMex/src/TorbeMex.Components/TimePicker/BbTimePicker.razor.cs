/*
 * Renders a button that opens a popover holding hour, minute, optional second and, in 12-hour
 * format, AM/PM selectors, and reports each change through ValueChanged. OnParametersSet copies
 * the bound Value into private hour, minute and second fields. Spinner, AM/PM and Now clicks edit
 * those fields and call UpdateValue, which builds a TimeSpan, clamps it to MinTime/MaxTime, stores
 * it in Value, raises ValueChanged and notifies any cascaded EditContext. Clear sets Value to null
 * and resets the fields instead. ShouldRender keeps a snapshot of the open state, Value and
 * Disabled, and redraws only on a new parameter pass or when one of those three changes.
 */
using System.Linq.Expressions;
using TorbeMex.Primitives;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using TorbeMex.Icons.Lucide.Components;

namespace TorbeMex.Components;

/// <summary>
/// A time picker component with hour/minute/AM-PM selectors.
/// </summary>
public class BbTimePicker : ComponentBase
{
    /// <summary>
    /// Raw SVG markup added through AddMarkupContent in BuildSpinner, so it is inserted as HTML
    /// rather than escaped text; this up chevron goes on each increment button and the down chevron
    /// below goes on each decrement button.
    /// </summary>
    private const string ChevronUpSvg =
        "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\" class=\"h-4 w-4\"><path d=\"m18 15-6-6-6 6\"></path></svg>";

    private const string ChevronDownSvg =
        "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\" class=\"h-4 w-4\"><path d=\"m6 9 6 6 6-6\"></path></svg>";

    /// <summary>
    /// Colon placed between spinners: once before minutes, and again before seconds when
    /// ShowSeconds is set.
    /// </summary>
    private const string SeparatorMarkup = "<span class=\"text-2xl font-medium mt-5\">:</span>";

    private const string FooterButtonClass =
        "flex-1 inline-flex items-center justify-center whitespace-nowrap rounded-md text-sm font-medium ring-offset-background transition-colors focus-visible:outline-none focus-visible:ring-2 focus-visible:ring-ring focus-visible:ring-offset-2 disabled:pointer-events-none disabled:opacity-50 border border-input bg-background hover:bg-accent hover:text-accent-foreground h-8 px-3";

    /// <summary>
    /// Passed to BbPopover's Open parameter and changed only by the OpenChanged callback created in
    /// BuildRenderTree.
    /// </summary>
    private bool _isOpen;
    /// <summary>
    /// Working hour in 0–23 that the spinners, AM/PM and Now edit before UpdateValue turns it into
    /// a TimeSpan; OnParametersSet overwrites the initial 12 with Value's hour, or with 0 when
    /// Value is null.
    /// </summary>
    private int _internalHour = 12;
    private int _internalMinute;
    private int _internalSecond;
    /// <summary>
    /// Half-day flag read by the 12-hour increment and decrement to decide whether to add 12;
    /// OnParametersSet, SetAmPm, SetNow and Clear keep it in step with _internalHour.
    /// </summary>
    private bool _isAm = true;
    /// <summary>
    /// Names the bound field for EditContext notifications; it stays at its default, whose
    /// FieldName is null, until a cascaded EditContext and ValueExpression are both present.
    /// </summary>
    private FieldIdentifier _fieldIdentifier;
    private EditContext? _editContext;

    /// <summary>
    /// Cascaded by an enclosing EditForm; used only when ValueExpression is also supplied.
    /// </summary>
    [CascadingParameter] private EditContext? CascadedEditContext { get; set; }

    #region Parameters

    /// <summary>
    /// Gets or sets the current time value.
    /// </summary>
    [Parameter]
    public TimeSpan? Value { get; set; }

    /// <summary>
    /// Gets or sets the callback for value changes.
    /// </summary>
    [Parameter]
    public EventCallback<TimeSpan?> ValueChanged { get; set; }

    /// <summary>
    /// Gets or sets the expression for form binding.
    /// </summary>
    [Parameter]
    public Expression<Func<TimeSpan?>>? ValueExpression { get; set; }

    /// <summary>
    /// Gets or sets the time format.
    /// </summary>
    [Parameter]
    public TimeFormat Format { get; set; } = TimeFormat.Hour12;

    /// <summary>
    /// Gets or sets whether to show seconds.
    /// </summary>
    [Parameter]
    public bool ShowSeconds { get; set; }

    /// <summary>
    /// Gets or sets the minute step (for minute selection).
    /// </summary>
    [Parameter]
    public int MinuteStep { get; set; } = 1;

    /// <summary>
    /// Gets or sets the minimum time.
    /// </summary>
    [Parameter]
    public TimeSpan? MinTime { get; set; }

    /// <summary>
    /// Gets or sets the maximum time.
    /// </summary>
    [Parameter]
    public TimeSpan? MaxTime { get; set; }

    /// <summary>
    /// Gets or sets whether the picker is disabled.
    /// </summary>
    [Parameter]
    public bool Disabled { get; set; }

    /// <summary>
    /// Gets or sets the placeholder text.
    /// </summary>
    [Parameter]
    public string Placeholder { get; set; } = "Select time";

    /// <summary>
    /// Gets or sets whether the field is required.
    /// </summary>
    [Parameter]
    public bool Required { get; set; }

    /// <summary>
    /// Gets or sets the CSS class.
    /// </summary>
    [Parameter]
    public string? Class { get; set; }

    /// <summary>
    /// Gets or sets additional attributes.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    #endregion

    #region Computed Properties

    /// <summary>
    /// Value takes precedence over the working fields, so the panel shows the bound time whenever
    /// there is one and otherwise the working fields, which are all zero after OnParametersSet with
    /// a null Value.
    /// </summary>
    private int CurrentHour => Value?.Hours ?? _internalHour;
    private int CurrentMinute => Value?.Minutes ?? _internalMinute;
    private int CurrentSecond => Value?.Seconds ?? _internalSecond;

    /// <summary>
    /// Converts the 0–23 hour for the 12-hour face: 0 shows as 12, 13 as 1, and 12 stays 12. In
    /// 24-hour format the hour is shown unchanged.
    /// </summary>
    private int DisplayHour => Format == TimeFormat.Hour24
        ? CurrentHour
        : CurrentHour % 12 == 0 ? 12 : CurrentHour % 12;

    /// <summary>
    /// Decides which AM/PM button is highlighted; it is derived from CurrentHour, not from _isAm.
    /// </summary>
    private bool IsAm => CurrentHour < 12;

    // Track which parameters changed to make intelligent render decisions
    private bool _parametersChanged;
    /// <summary>
    /// Snapshot taken at the last allowed render; ShouldRender redraws only when the current value
    /// of one of these three differs from it.
    /// </summary>
    private TimeSpan? _lastValue;
    private bool _lastIsOpen;
    private bool _lastDisabled;

    /// <inheritdoc />
    protected override bool ShouldRender()
    {
        // Always render if parameters changed
        if (_parametersChanged)
        {
            // The forced render after OnParametersSet also refreshes the snapshot, so the next
            // comparison starts from what was just drawn.
            _parametersChanged = false;
            _lastIsOpen = _isOpen;
            _lastValue = Value;
            _lastDisabled = Disabled;
            return true;
        }

        // Only render if the open state, value or disabled state actually changed (prevents hover flickering)
        if (_isOpen != _lastIsOpen || Value != _lastValue || Disabled != _lastDisabled)
        {
            _lastIsOpen = _isOpen;
            _lastValue = Value;
            _lastDisabled = Disabled;
            return true;
        }

        // Returning false skips only this render, and ComponentBase always performs the first
        // render regardless. A click that leaves Value, _isOpen and Disabled unchanged, such as a
        // spinner step clamped back to the same time, produces no redraw.
        return false;
    }

    #endregion

    /// <inheritdoc />
    protected override void OnParametersSet()
    {
        // Mark that parameters changed to ensure we render
        _parametersChanged = true;

        // Re-syncs the working fields from Value on every parameter pass, so any parent re-render
        // replaces them with whatever Value the parent passes in.
        if (Value.HasValue)
        {
            _internalHour = Value.Value.Hours;
            _internalMinute = Value.Value.Minutes;
            _internalSecond = Value.Value.Seconds;
            _isAm = Value.Value.Hours < 12;
        }
        else
        {
            // A null Value resets the fields to 00:00:00 AM, which is where the spinners then
            // start.
            _internalHour = 0;
            _internalMinute = 0;
            _internalSecond = 0;
            _isAm = true;
        }

        // Set up form integration
        if (CascadedEditContext != null && ValueExpression != null)
        {
            // Captured once both are present and kept afterwards; FieldIdentifier.Create reads the
            // member access in the lambda, e.g. () => model.Start names Start on model.
            _editContext = CascadedEditContext;
            _fieldIdentifier = FieldIdentifier.Create(ValueExpression);
        }
    }

    private void NotifyFieldChanged()
    {
        // The FieldName check rejects the default FieldIdentifier, so no notification is sent with
        // an unset field.
        if (_editContext != null && ValueExpression != null && _fieldIdentifier.FieldName != null)
        {
            _editContext.NotifyFieldChanged(in _fieldIdentifier);
        }
    }

    /// <summary>
    /// Formats the trigger label. In 24-hour format TimeSpan's hh is the 0–23 hours component, so
    /// 13:05 gives "13:05". In 12-hour format 0 maps to 12 and a period is added, so 00:30 gives
    /// "12:30 AM" and 13:05 gives "01:05 PM".
    /// </summary>
    private string FormatTime(TimeSpan time)
    {
        if (Format == TimeFormat.Hour24)
        {
            return ShowSeconds ? time.ToString(@"hh\:mm\:ss") : time.ToString(@"hh\:mm");
        }

        var hour = time.Hours % 12;
        if (hour == 0) hour = 12;
        var period = time.Hours < 12 ? "AM" : "PM";

        return ShowSeconds
            ? $"{hour:D2}:{time.Minutes:D2}:{time.Seconds:D2} {period}"
            : $"{hour:D2}:{time.Minutes:D2} {period}";
    }

    private async Task UpdateValue()
    {
        // Single path by which the spinner, AM/PM and Now edits become the bound value.
        var newTime = new TimeSpan(_internalHour, _internalMinute, _internalSecond);

        // Apply min/max constraints
        if (MinTime.HasValue && newTime < MinTime.Value)
            newTime = MinTime.Value;
        // Max is checked after Min, so when MinTime is later than MaxTime the result is MaxTime.
        // The working fields are not updated after clamping: 07:00 with MinTime 08:30 becomes
        // 08:30 while _internalHour stays 7 until the next OnParametersSet.
        if (MaxTime.HasValue && newTime > MaxTime.Value)
            newTime = MaxTime.Value;

        // Storing the time locally lets the new value show at once; ShouldRender sees Value differ
        // from its snapshot and allows the redraw requested below.
        Value = newTime;
        // With @bind-Value the model property is set inside this callback, so awaiting it first
        // means validation triggered by NotifyFieldChanged sees the new time.
        await ValueChanged.InvokeAsync(newTime);
        NotifyFieldChanged();
        StateHasChanged();
    }

    private async Task IncrementHour()
    {
        if (Format == TimeFormat.Hour24)
        {
            // 23 wraps to 0.
            _internalHour = (_internalHour + 1) % 24;
        }
        else
        {
            // 12-hour mode steps within the current half-day without switching it: PM 23 gives
            // hour 11, then 0, then 12 (noon), and AM 11 gives 0 (midnight). The half changes only
            // through SetAmPm.
            var hour = _internalHour % 12;
            hour = (hour + 1) % 12;
            _internalHour = _isAm ? hour : hour + 12;
            if (_internalHour == 12 && _isAm) _internalHour = 0;
            if (_internalHour == 0 && !_isAm) _internalHour = 12;
        }
        await UpdateValue();
    }

    private async Task DecrementHour()
    {
        if (Format == TimeFormat.Hour24)
        {
            // Adding 24 before the modulo keeps the result non-negative, so 0 goes to 23.
            _internalHour = (_internalHour - 1 + 24) % 24;
        }
        else
        {
            var hour = _internalHour % 12;
            // Same half-day wrap downward: AM 0 gives (0 − 1 + 12) % 12 = 11, and PM 12 gives 11 +
            // 12 = 23.
            hour = (hour - 1 + 12) % 12;
            _internalHour = _isAm ? hour : hour + 12;
            if (_internalHour == 12 && _isAm) _internalHour = 0;
            if (_internalHour == 0 && !_isAm) _internalHour = 12;
        }
        await UpdateValue();
    }

    private async Task IncrementMinute()
    {
        // Minutes wrap without carrying into the hour, e.g. 50 + 15 gives 5 with the hour
        // unchanged.
        _internalMinute = (_internalMinute + MinuteStep) % 60;
        await UpdateValue();
    }

    private async Task DecrementMinute()
    {
        // Adding 60 before the modulo keeps the remainder non-negative, e.g. 5 − 15 + 60 = 50.
        _internalMinute = (_internalMinute - MinuteStep + 60) % 60;
        await UpdateValue();
    }

    private async Task IncrementSecond()
    {
        // Seconds always step by 1, whatever MinuteStep is, and wrap without carrying into the
        // minute.
        _internalSecond = (_internalSecond + 1) % 60;
        await UpdateValue();
    }

    private async Task DecrementSecond()
    {
        _internalSecond = (_internalSecond - 1 + 60) % 60;
        await UpdateValue();
    }

    private async Task SetAmPm(bool isAm)
    {
        _isAm = isAm;
        // Shifts the hour by 12 only when it lies in the other half, e.g. 09:xx becomes 21:xx when
        // PM is chosen. Choosing the half already set leaves the hour alone but still goes through
        // UpdateValue and raises ValueChanged.
        if (isAm && _internalHour >= 12)
            _internalHour -= 12;
        else if (!isAm && _internalHour < 12)
            _internalHour += 12;
        await UpdateValue();
    }

    private async Task SetNow()
    {
        // Uses local clock time. Minutes are floored to a multiple of MinuteStep, so 10:47 with
        // step 15 gives 10:45, and seconds are zero unless ShowSeconds is set.
        var now = DateTime.Now.TimeOfDay;
        _internalHour = now.Hours;
        _internalMinute = (now.Minutes / MinuteStep) * MinuteStep;
        _internalSecond = ShowSeconds ? now.Seconds : 0;
        _isAm = _internalHour < 12;
        await UpdateValue();
        StateHasChanged();
    }

    /// <summary>
    /// Does not go through UpdateValue, so MinTime and MaxTime cannot turn the cleared value back
    /// into a time; ValueChanged receives null.
    /// </summary>
    private async Task Clear()
    {
        Value = null;
        _internalHour = 0;
        _internalMinute = 0;
        _internalSecond = 0;
        _isAm = true;
        await ValueChanged.InvokeAsync(null);
        NotifyFieldChanged();
        StateHasChanged();
    }

    /// <summary>
    /// Muted text when there is no Value, and the caller's Class is merged last through
    /// ClassNames.cn.
    /// </summary>
    private string ButtonCssClass => ClassNames.cn(
        "w-[180px] justify-start text-left font-normal",
        !Value.HasValue ? "text-muted-foreground" : null,
        Disabled ? "opacity-50 pointer-events-none" : null,
        Class);

    private static string ScrollButtonClass => ClassNames.cn(
        "w-12 h-8 flex items-center justify-center",
        "hover:bg-accent hover:text-accent-foreground",
        "transition-colors",
        "disabled:opacity-50 disabled:cursor-not-allowed");

    /// <summary>
    /// Highlights the button whose half matches IsAm, so AM is highlighted for any time before noon
    /// and also when no Value is set and the working hour is 0.
    /// </summary>
    private string GetAmPmButtonClass(bool isAm) => ClassNames.cn(
        "w-12 h-10 text-sm font-medium transition-colors",
        isAm == IsAm ? "bg-primary text-primary-foreground" : "hover:bg-accent hover:text-accent-foreground",
        "disabled:opacity-50 disabled:cursor-not-allowed");

    #region Rendering

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // AdditionalAttributes are splatted onto the popover, not onto the trigger button.
        builder.OpenComponent<BbPopover>(0);
        builder.AddMultipleAttributes(1, AdditionalAttributes);
        builder.AddComponentParameter(2, "Open", _isOpen);
        // Because the callback is created with this component as receiver, the component
        // re-renders after it runs, and ShouldRender allows that render since _isOpen now differs
        // from its snapshot.
        builder.AddComponentParameter(3, "OpenChanged", EventCallback.Factory.Create<bool>(this, value => { _isOpen = value; }));
        builder.AddAttribute(4, "ChildContent", new RenderFragment(BuildPopoverChildren));
        builder.CloseComponent();
    }

    private void BuildPopoverChildren(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BbPopoverTrigger>(0);
        builder.AddComponentParameter(1, "AsChild", true);
        builder.AddAttribute(2, "ChildContent", new RenderFragment(BuildTriggerButton));
        builder.CloseComponent();

        builder.OpenComponent<BbPopoverContent>(3);
        builder.AddComponentParameter(4, "Class", "w-auto p-4");
        builder.AddComponentParameter(5, "Align", PopoverAlign.Start);
        builder.AddAttribute(6, "ChildContent", new RenderFragment(BuildPanel));
        builder.CloseComponent();
    }

    private void BuildTriggerButton(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BbButton>(0);
        builder.AddComponentParameter(1, "Variant", ButtonVariant.Outline);
        builder.AddComponentParameter(2, "Class", ButtonCssClass);
        builder.AddComponentParameter(3, "Disabled", Disabled);
        // Null when Required is false; "true" is the only value ever passed.
        builder.AddComponentParameter(4, "aria-required", Required ? "true" : null);
        builder.AddAttribute(5, "ChildContent", new RenderFragment(BuildTriggerLabel));
        builder.CloseComponent();
    }

    private void BuildTriggerLabel(RenderTreeBuilder builder)
    {
        builder.OpenComponent<LucideIcon>(0);
        builder.AddComponentParameter(1, "Name", "clock");
        builder.AddComponentParameter(2, "Class", "mr-2 h-4 w-4");
        builder.CloseComponent();

        // The two branches use different sequence numbers, so the diff treats the formatted time
        // and the placeholder as separate elements when Value switches between set and null.
        if (Value.HasValue)
        {
            builder.OpenElement(3, "span");
            builder.AddContent(4, FormatTime(Value.Value));
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", "text-muted-foreground");
            builder.AddContent(7, Placeholder);
            builder.CloseElement();
        }
    }

    private void BuildPanel(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex flex-col gap-4");

        // Selectors
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "flex items-center gap-2");

        // The hour spinner shows DisplayHour, which is 1–12 in 12-hour format, while its buttons
        // edit the 0–23 working hour.
        BuildSpinner(builder, 4, "Hour", DisplayHour, IncrementHour, DecrementHour);
        builder.AddMarkupContent(5, SeparatorMarkup);
        BuildSpinner(builder, 6, "Min", CurrentMinute, IncrementMinute, DecrementMinute);

        if (ShowSeconds)
        {
            builder.AddMarkupContent(7, SeparatorMarkup);
            BuildSpinner(builder, 8, "Sec", CurrentSecond, IncrementSecond, DecrementSecond);
        }

        // The AM/PM column appears only in 12-hour format; its empty label span lines the buttons
        // up with the spinners' labels.
        if (Format == TimeFormat.Hour12)
        {
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "flex flex-col items-center ml-2");
            builder.AddMarkupContent(11, "<span class=\"text-xs text-muted-foreground mb-1\">&nbsp;</span>");
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "flex flex-col border rounded-md overflow-hidden");
            BuildAmPmButton(builder, 14, true);
            BuildAmPmButton(builder, 15, false);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();

        // Quick actions
        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "flex justify-between gap-2");
        BuildFooterButton(builder, 18, "Now", Disabled, SetNow);
        // Clear is disabled when Value is null; Now stays enabled unless the picker is disabled.
        BuildFooterButton(builder, 19, "Clear", Disabled || !Value.HasValue, Clear);
        builder.CloseElement();

        builder.CloseElement();
    }

    private void BuildSpinner(RenderTreeBuilder builder, int sequence, string label, int value, Func<Task> increment, Func<Task> decrement)
    {
        // Opening a region lets the inner sequence numbers restart at 0 without colliding with the
        // caller's numbering, so the same helper can appear several times in one tree.
        builder.OpenRegion(sequence);

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex flex-col items-center");

        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "text-xs text-muted-foreground mb-1");
        builder.AddContent(4, label);
        builder.CloseElement();

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "flex flex-col items-center border rounded-md");

        builder.OpenElement(7, "button");
        builder.AddAttribute(8, "type", "button");
        builder.AddAttribute(9, "class", ScrollButtonClass);
        // Bound to this component, so it re-renders once the increment or decrement task
        // completes.
        builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, increment));
        // Blazor omits a boolean attribute whose value is false, so the buttons are disabled only
        // when Disabled is true.
        builder.AddAttribute(11, "disabled", Disabled);
        builder.AddMarkupContent(12, ChevronUpSvg);
        builder.CloseElement();

        builder.OpenElement(13, "span");
        builder.AddAttribute(14, "class", "w-12 h-10 flex items-center justify-center text-lg font-medium tabular-nums");
        // Two-digit display, e.g. 5 becomes "05".
        builder.AddContent(15, value.ToString("D2"));
        builder.CloseElement();

        builder.OpenElement(16, "button");
        builder.AddAttribute(17, "type", "button");
        builder.AddAttribute(18, "class", ScrollButtonClass);
        builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, decrement));
        builder.AddAttribute(20, "disabled", Disabled);
        builder.AddMarkupContent(21, ChevronDownSvg);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();

        builder.CloseRegion();
    }

    private void BuildAmPmButton(RenderTreeBuilder builder, int sequence, bool isAm)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", GetAmPmButtonClass(isAm));
        // The lambda captures isAm, so each button sets its own half.
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetAmPm(isAm)));
        builder.AddAttribute(4, "disabled", Disabled);
        builder.AddContent(5, isAm ? "AM" : "PM");
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void BuildFooterButton(RenderTreeBuilder builder, int sequence, string text, bool disabled, Func<Task> onClick)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", FooterButtonClass);
        // Takes a per-button flag rather than the component's Disabled, so Clear can be disabled
        // on its own.
        builder.AddAttribute(3, "disabled", disabled);
        builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddContent(5, text);
        builder.CloseElement();
        builder.CloseRegion();
    }

    #endregion
}
