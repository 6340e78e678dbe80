using TorbeMex.Primitives;
using TorbeMex.Primitives.Utilities;
using TorbeMex.Icons.Lucide.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using System.Globalization;
using System.Linq.Expressions;

namespace TorbeMex.Components;

/// <summary>
/// Date picker whose trigger is either an outline button showing the value or, when Editable, a
/// text input with a separate calendar toggle; both open a popover calendar.
/// </summary>
public class BbDatePicker : ComponentBase
{
    [Parameter]
    public DateTime? Value { get; set; }

    [Parameter]
    public EventCallback<DateTime?> ValueChanged { get; set; }

    [Parameter]
    public Expression<Func<DateTime?>>? ValueExpression { get; set; }

    [Parameter]
    public string? Placeholder { get; set; }

    private string EffectivePlaceholder => Placeholder ?? Localizer["DatePicker.Placeholder"];

    [Parameter]
    public DateTime? MinDate { get; set; }

    [Parameter]
    public DateTime? MaxDate { get; set; }

    [Parameter]
    public Func<DateTime, bool>? DisabledDates { get; set; }

    [Parameter]
    public Func<DateTime, string>? DayClassFunc { get; set; }

    [Parameter]
    public RenderFragment<CalendarDayContext>? DayTemplate { get; set; }

    [Parameter]
    public DayOfWeek? FirstDayOfWeek { get; set; }

    /// <summary>
    /// Enables inline text entry in the trigger. The value is committed (calendar navigation
    /// and <see cref="ValueChanged"/> notification) when the input loses focus or Enter is
    /// pressed. Invalid text reverts the display on blur. Not a combobox — only dates can be
    /// entered; the calendar icon still opens the picker. {Default: disabled}
    /// </summary>
    [Parameter]
    public bool Editable { get; set; }

    /// <summary>
    /// Formats tried (most specific first) when committing inline-entered text. The canonical
    /// "yyyy-MM-dd" input format is always accepted in addition to these. {Default: null → DateFormat}
    /// </summary>
    [Parameter]
    public string[]? InputFormats { get; set; }

    /// <summary>
    /// .NET format string for inline input and for rendering the value in the trigger.
    /// Culture-sensitive — the user is most likely to enter dates in their own locale.
    /// The default, "d", is the current culture's ShortDatePattern. {Default: "d"}
    /// </summary>
    [Parameter]
    public string DateFormat { get; set; } = "d";

    /// <summary>
    /// Parsed with the invariant culture as a last resort, after every culture-sensitive format has
    /// failed.
    /// </summary>
    private const string IsoInputFormat = "yyyy-MM-dd";

    [Parameter]
    public bool Disabled { get; set; }

    [Parameter]
    public bool Required { get; set; }

    [Parameter]
    public string? Class { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    [Inject]
    private IBbLocalizer Localizer { get; set; } = null!;

    private bool _isOpen;
    private BbCalendar? _calendar;
    /// <summary>
    /// One-shot guard so the active day is focused once per open; reset in HandleOpenChanged when
    /// the popover opens.
    /// </summary>
    private bool _focusDone;
    /// <summary>
    /// Only meaningful once both a cascaded EditContext and a ValueExpression are present;
    /// otherwise no field notifications are sent.
    /// </summary>
    private FieldIdentifier _fieldIdentifier;
    private EditContext? _editContext;
    /// <summary>
    /// Raw text shown in the editable input; can differ from Value briefly while invalid text is
    /// being displayed before revert.
    /// </summary>
    private string? _inputText;
    /// <summary>
    /// Last Value the inline text was synced from, used to tell an external Value change from an
    /// internal one.
    /// </summary>
    private DateTime? _lastSyncedValue;
    /// <summary>
    /// Forces the first OnParametersSet to sync text even when Value is null and equals the default
    /// _lastSyncedValue.
    /// </summary>
    private bool _inputTextInitialized;

    [CascadingParameter]
    private EditContext? CascadedEditContext { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BbPopover>(0);
        // Cast to bool? because the popover's Open parameter is nullable; passing a plain bool
        // would not match its type.
        builder.AddComponentParameter(1, "Open", (bool?)_isOpen);
        builder.AddComponentParameter(2, "OpenChanged", EventCallback.Factory.Create<bool>(this, HandleOpenChanged));
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)RenderPopoverContent);
        builder.CloseComponent();
    }

    private void RenderPopoverContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BbPopoverTrigger>(0);
        builder.AddComponentParameter(1, "AsChild", true);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)RenderTrigger);
        builder.CloseComponent();

        builder.OpenComponent<BbPopoverContent>(3);
        builder.AddComponentParameter(4, "Class", "w-auto p-0");
        builder.AddComponentParameter(5, "Align", PopoverAlign.Start);
        builder.AddComponentParameter(6, "OnContentReady", EventCallback.Factory.Create(this, HandleContentReady));
        builder.AddComponentParameter(7, "ChildContent", (RenderFragment)RenderCalendar);
        builder.CloseComponent();
    }

    private void RenderTrigger(RenderTreeBuilder builder)
    {
        // Editable mode replaces the button with an input whose displayed text comes from
        // _inputText, not directly from Value.
        if (Editable)
        {
            builder.OpenComponent<BbDatePickerInput>(0);
            builder.AddComponentParameter(1, "Text", _inputText);
            builder.AddComponentParameter(2, "Placeholder", EffectivePlaceholder);
            builder.AddComponentParameter(3, "Disabled", Disabled);
            builder.AddComponentParameter(4, "Required", Required);
            builder.AddComponentParameter(5, "Class", Class);
            builder.AddComponentParameter(6, "OnCommit", EventCallback.Factory.Create<string>(this, HandleInputCommit));
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<BbButton>(7);
        builder.AddComponentParameter(8, "Variant", ButtonVariant.Outline);
        builder.AddComponentParameter(9, "Class", ButtonCssClass);
        builder.AddComponentParameter(10, "aria-required", Required ? "true" : null);
        builder.AddComponentParameter(11, "ChildContent", (RenderFragment)RenderButtonContent);
        builder.AddComponentParameter(12, "Disabled", Disabled);
        builder.CloseComponent();
    }

    private void RenderButtonContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<LucideIcon>(0);
        builder.AddComponentParameter(1, "Name", "calendar");
        builder.AddComponentParameter(2, "Class", "mr-2 h-4 w-4");
        builder.CloseComponent();

        if (Value.HasValue)
        {
            builder.OpenElement(3, "span");
            // Formatting uses the current culture, so the same date renders differently per locale
            // with the default "d".
            builder.AddContent(4, Value.Value.ToString(DateFormat));
            builder.CloseElement();
            return;
        }

        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "class", "text-muted-foreground");
        builder.AddContent(7, EffectivePlaceholder);
        builder.CloseElement();
    }

    private void RenderCalendar(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BbCalendar>(0);
        builder.AddComponentParameter(1, "Selected", Value);
        builder.AddComponentParameter(2, "SelectedChanged", EventCallback.Factory.Create<DateTime?>(this, HandleDateSelected));
        builder.AddComponentParameter(3, "MinDate", MinDate);
        builder.AddComponentParameter(4, "MaxDate", MaxDate);
        builder.AddComponentParameter(5, "DisabledDates", DisabledDates);
        builder.AddComponentParameter(6, "FirstDayOfWeek", FirstDayOfWeek);
        builder.AddComponentParameter(7, "DayClassFunc", DayClassFunc);
        builder.AddComponentParameter(8, "DayTemplate", DayTemplate);
        // Captured so HandleContentReady can move focus into the calendar after the popover
        // content is ready.
        builder.AddComponentReferenceCapture(9, reference => _calendar = (BbCalendar)reference);
        builder.CloseComponent();
    }

    protected override void OnParametersSet()
    {
        base.OnParametersSet();

        // Both are required: without ValueExpression there is no field to identify, and without a
        // context nothing would be notified.
        if (CascadedEditContext is not null && ValueExpression is not null)
        {
            _editContext = CascadedEditContext;
            _fieldIdentifier = FieldIdentifier.Create(ValueExpression);
        }

        // Sync the inline text only when Value changes from outside (first render, or
        // SetParametersAsync) — otherwise a committed value would overwrite the raw text
        // the user just typed.
        if (!_inputTextInitialized || Value != _lastSyncedValue)
        {
            _inputTextInitialized = true;
            _lastSyncedValue = Value;
            _inputText = Value?.ToString(DateFormat);
        }
    }

    private string? ButtonCssClass => ClassNames.cn(
        "w-[280px] justify-start text-left font-normal",
        !Value.HasValue ? "text-muted-foreground" : null,
        Disabled ? "opacity-50 pointer-events-none" : null,
        Class);

    private async Task HandleDateSelected(DateTime? date)
    {
        // SetValueAsync records the new value as synced, so the EditContext notification
        // fired from it survives OnParametersSet without a text sync — the committed date
        // is already displayed.
        await SetValueAsync(date);
        // Closes the popover only after the value is committed and ValueChanged has run.
        _isOpen = false;
    }

    private async Task SetValueAsync(DateTime? date)
    {
        // Keep _lastSyncedValue in step with every Value change — otherwise the next
        // OnParametersSet would mistake an internal change for an external one and
        // recompute _inputText mid-interaction.
        Value = date;
        _lastSyncedValue = date;
        // Normalises the text to DateFormat, so "2026-05-09" typed with a different default format
        // is redisplayed in that format.
        _inputText = date?.ToString(DateFormat);
        await ValueChanged.InvokeAsync(date);

        // Notify the EditContext so form validation (validators, Required) revalidates with the
        // new value.
        if (_editContext is not null && ValueExpression is not null && _fieldIdentifier.FieldName is not null)
        {
            _editContext.NotifyFieldChanged(_fieldIdentifier);
        }
    }

    private async Task HandleInputCommit(string? text)
    {
        // Whitespace-only input is treated as empty and clears the value.
        var trimmed = text?.Trim();

        if (string.IsNullOrEmpty(trimmed))
        {
            await SetValueAsync(null);
            return;
        }

        // A date that parses but falls outside MinDate/MaxDate or is disabled is rejected just
        // like unparseable text.
        if (TryParseInput(trimmed, out var date) && IsSelectable(date))
        {
            await SetValueAsync(date);
            return;
        }

        // Invalid or unselectable: render the typed text once, then revert to the last
        // committed value.
        _inputText = trimmed;
        // Rendering the typed text first and yielding lets the browser receive a different value
        // before the revert; if _inputText went straight back to its old value, no diff would be
        // produced and the stale typed text could stay in the input.
        StateHasChanged();
        await Task.Yield();
        _inputText = Value?.ToString(DateFormat);
        StateHasChanged();
    }

    private bool TryParseInput(string text, out DateTime date)
    {
        // Culture-sensitive formats first (the user's own locale is the most likely to be
        // typed), then the canonical ISO input format so a pasted "2026-05-09" always works.
        var formats = InputFormats is { Length: > 0 } ? InputFormats : [DateFormat];

        foreach (var format in formats)
        {
            // DateTimeStyles.None rejects leading or trailing whitespace, which is why the caller
            // trims first.
            if (DateTime.TryParseExact(text, format, CultureInfo.CurrentCulture, DateTimeStyles.None, out date))
            {
                return true;
            }
        }

        return DateTime.TryParseExact(text, IsoInputFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
    }

    private bool IsSelectable(DateTime date)
    {
        // Compares only the date part, so a MinDate carrying a time of day still allows that whole
        // day.
        if (MinDate.HasValue && date.Date < MinDate.Value.Date)
        {
            return false;
        }

        if (MaxDate.HasValue && date.Date > MaxDate.Value.Date)
        {
            return false;
        }

        // A null DisabledDates yields null, which is not true, so every date within range is
        // selectable.
        return DisabledDates?.Invoke(date) != true;
    }

    private void HandleOpenChanged(bool isOpen)
    {
        _isOpen = isOpen;

        if (isOpen)
        {
            // Re-arm the one-shot focus of the active day for this open.
            _focusDone = false;
        }
    }

    private async Task HandleContentReady()
    {
        // Focus the active day only once per open.
        if (_focusDone || _calendar is null)
        {
            return;
        }

        _focusDone = true;
        await _calendar.FocusActiveDayAsync();
    }
}
