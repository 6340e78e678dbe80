/*
 * Tests the TorbeMex date, time and colour pickers and the ColorUtils helpers with bUnit. Most
 * tests open a picker through its trigger button, then click the dialog's buttons, type into its
 * inputs, send keys, or call the JS-invokable methods a script would call. They check the raised
 * value and the trigger text. Days are found by the id suffix DayId builds and time-panel buttons
 * by position through Press, so both depend on the rendered ids and button order.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using TorbeMex.Components;
using PopoverContent = TorbeMex.Primitives.Popover.BbPopoverContent;

namespace TorbeMex.Tests;

public class PickerTests : BunitContext
{
    private static readonly DateTime March15 = new(2024, 3, 15);

    public PickerTests()
    {
        Services.AddTorbeMex();
        JSInterop.Mode = JSRuntimeMode.Loose;
    }

    /// <summary>
    /// Matches an id ending in "-day-" plus the date as yyyyMMdd. For example, 20 March 2024 gives
    /// "[id$='-day-20240320']", whatever prefix the component adds.
    /// </summary>
    private static string DayId(DateTime d) => $"[id$='-day-{d:yyyyMMdd}']";

    [Theory]
    [InlineData("escape", "2024-03-15")]
    [InlineData("outside", "2024-03-15")]
    [InlineData("pick", "2024-03-20")]
    public async Task DatePickerOpensItsCalendarAndClosesOnEscapeOutsideClickOrPick(string how, string shown)
    {
        // The dialog exists only while the popover is open, and aria-expanded on the trigger
        // follows it. Each way of closing must leave the date shown in "yyyy-MM-dd", with a new
        // date only after a pick.
        var cut = Render<BbDatePicker>(p => p.Add(d => d.Value, March15).Add(d => d.DateFormat, "yyyy-MM-dd"));
        Assert.Empty(cut.FindAll("[role=dialog]"));
        cut.Find("button").Click();
        Assert.Equal("true", cut.Find("button").GetAttribute("aria-expanded"));
        var content = cut.FindComponent<PopoverContent>().Instance;
        if (how == "pick")
            cut.Find($"[role=dialog] {DayId(new(2024, 3, 20))}").Click();
        else
            await cut.InvokeAsync(how == "escape" ? content.JsOnEscapeKey : content.JsOnClickOutside);
        Assert.Empty(cut.FindAll("[role=dialog]"));
        Assert.Equal("false", cut.Find("button").GetAttribute("aria-expanded"));
        Assert.Equal(shown, cut.Find("button span").TextContent);
    }

    [Theory]
    [InlineData("5.1.2026", "2026-01-05", "05.01.2026")]
    [InlineData("2026-01-05", "2026-01-05", "05.01.2026")]
    [InlineData("nonsense", null, "01.02.2025")]
    [InlineData("5.1.2030", null, "01.02.2025")]
    public async Task DateInputParsesItsFormatsAndIsoAndRevertsTheRest(string typed, string? expected, string shown)
    {
        DateTime? raised = null;
        // "5.1.2026" parses with the extra "d.M.yyyy" format and ISO text parses too, both showing
        // as "05.01.2026". "nonsense" does not parse and "5.1.2030" is past MaxDate, so neither
        // raises anything and the input falls back to 1 February 2025.
        var cut = Render<BbDatePicker>(p => p.Add(d => d.Editable, true).Add(d => d.Value, new DateTime(2025, 2, 1))
            .Add(d => d.DateFormat, "dd.MM.yyyy").Add(d => d.InputFormats, ["d.M.yyyy"])
            .Add(d => d.MaxDate, new DateTime(2026, 12, 31)).Add(d => d.ValueChanged, v => raised = v));
        await cut.Find("input").ChangeAsync(new ChangeEventArgs { Value = typed });
        Assert.Equal(expected is null ? null : DateTime.Parse(expected, CultureInfo.InvariantCulture), raised);
        // Waits because the reverted text can arrive in a later render.
        cut.WaitForAssertion(() => Assert.Equal(shown, cut.Find("input").GetAttribute("value")), TimeSpan.FromSeconds(5));
    }

    [Fact]
    public void CalendarMovesMonthsWithItsButtonsAndSelectsDays()
    {
        DateTime? raised = null;
        // MinDate 10 February makes 9 February unselectable. The first labelled button goes back a
        // month and the second goes forward.
        var cut = Render<BbCalendar>(p => p.Add(c => c.Selected, March15).Add(c => c.MinDate, new DateTime(2024, 2, 10))
            .Add(c => c.SelectedChanged, v => raised = v));
        var buttons = cut.FindAll("button[aria-label]");
        buttons[0].Click();
        // The month name comes from the current culture, so the assert holds in any locale.
        Assert.Equal(CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(2), cut.FindAll("[role=combobox] span")[0].TextContent);
        cut.Find(DayId(new(2024, 2, 9))).Click();
        Assert.Null(raised);
        Assert.True(cut.Find(DayId(new(2024, 2, 9))).HasAttribute("disabled"));
        // Two steps forward from February reach April, where the 2nd can be picked and its cell
        // gets aria-selected.
        cut.FindAll("button[aria-label]")[1].Click();
        cut.FindAll("button[aria-label]")[1].Click();
        cut.Find(DayId(new(2024, 4, 2))).Click();
        Assert.Equal(new DateTime(2024, 4, 2), raised);
        Assert.True(cut.Find(DayId(new(2024, 4, 2))).ParentElement!.HasAttribute("aria-selected"));
    }

    [Theory]
    [InlineData("ArrowRight", false, "2024-03-16")]
    [InlineData("ArrowUp", false, "2024-03-08")]
    [InlineData("ArrowDown", false, "2024-04-01")]
    [InlineData("Home", false, "2024-03-01")]
    [InlineData("End", false, "2024-03-20")]
    [InlineData("PageUp", false, "2024-02-15")]
    [InlineData("PageUp", true, "2023-03-15")]
    [InlineData("PageDown", true, "2025-03-01")]
    public async Task CalendarWalksDaysWithTheKeyboard(string key, bool shift, string expected)
    {
        // March's days after the 20th are disabled (End stops there, ArrowDown skips them), and
        // MaxDate refuses the 15th a year on.
        var cut = Render<BbCalendar>(p => p.Add(c => c.Selected, March15).Add(c => c.MaxDate, new DateTime(2025, 3, 14))
            .Add(c => c.DisabledDates, d => d > new DateTime(2024, 3, 20) && d < new DateTime(2024, 4, 1)));
        await cut.Find("table").KeyDownAsync(new KeyboardEventArgs { Key = key, ShiftKey = shift });
        var date = DateTime.Parse(expected, CultureInfo.InvariantCulture);
        // The focused day is the one with tabindex "0", so the wait lasts until focus has moved
        // there.
        cut.WaitForAssertion(() => Assert.Equal("0", cut.Find(DayId(date)).GetAttribute("tabindex")), TimeSpan.FromSeconds(5));
    }

    [Fact]
    public void DisabledDatePickerButtonIsDisabledAndAnInvalidInputShowsItsBorder()
    {
        // Disabled reaches the trigger button, and IsInvalid on the input variant adds
        // border-destructive to its wrapper div.
        var picker = Render<BbDatePicker>(p => p.Add(d => d.Disabled, true));
        Assert.True(picker.Find("button").HasAttribute("disabled"));

        var input = Render<BbDatePickerInput>(p => p.Add(d => d.IsInvalid, true));
        Assert.Contains("border-destructive", input.Find("div").ClassList);
    }

    [Fact]
    public void CalendarKeepsTheBrowserDefaultOfTheKeysItDoesNotHandle()
    {
        var module = JSInterop.SetupModule("./_content/TorbeMex.Primitives/js/primitives/element-utils.js");
        var cut = Render<BbCalendar>(p => p.Add(c => c.Selected, March15));

        // Arrow keys are blocked through the element-utils preventKeys call, not a Blazor
        // preventDefault attribute, so keys left off its list, such as Tab, keep their browser
        // behaviour. Arguments[1] is the key list passed to it.
        Assert.DoesNotContain("preventdefault", cut.Find("table").OuterHtml, StringComparison.OrdinalIgnoreCase);
        var keys = (string[])module.Invocations["preventKeys"].Single().Arguments[1]!;
        Assert.Contains("ArrowDown", keys);
        Assert.DoesNotContain("Tab", keys);
    }

    [Fact]
    public void CalendarShowsTheMonthOfASelectedDateSetByItsParent()
    {
        var cut = Render<BbCalendar>(p => p.Add(c => c.Selected, March15));
        // Changing Selected from the parent must move the shown month to July and drop March's
        // days.
        cut.Render(p => p.Add(c => c.Selected, new DateTime(2024, 7, 20)));
        Assert.NotNull(cut.Find(DayId(new(2024, 7, 20))));
        Assert.Empty(cut.FindAll(DayId(new(2024, 3, 15))));
    }

    // Panel buttons in order: hour up, hour down, minute up, minute down, [AM, PM,] Now, Clear.
    private static void Press(IRenderedComponent<BbTimePicker> cut, params int[] buttons)
    {
        // The buttons are looked up again for every index, so each click acts on the markup after
        // the previous re-render.
        foreach (var i in buttons)
            cut.FindAll("[role=dialog] button")[i].Click();
    }

    [Fact]
    public void TimePickerSets1405AndShowsItIn12HourFormat()
    {
        TimeSpan? raised = null;
        var cut = Render<BbTimePicker>(p => p.Add(t => t.ValueChanged, v => raised = v));
        cut.Find("button").Click();
        // From the blank 12 AM start, two hour-ups make 02:00, PM (5) makes it 14:00, and five
        // minute-ups give 14:05, shown as "02:05 PM".
        Press(cut, 0, 0, 5, 2, 2, 2, 2, 2);
        Assert.Equal(new TimeSpan(14, 5, 0), raised);
        Assert.Equal("02:05 PM", cut.Find("button span").TextContent);
    }

    [Fact]
    public void BlankTwelveHourPickerStartsAt12Am()
    {
        TimeSpan? raised = null;
        var cut = Render<BbTimePicker>(p => p.Add(t => t.ValueChanged, v => raised = v));
        cut.Find("button").Click();
        // Index 4 is AM, highlighted with bg-primary before any press. One minute-up then raises
        // 00:01.
        Assert.Contains("bg-primary", cut.FindAll("[role=dialog] button")[4].ClassName);
        Press(cut, 2);
        Assert.Equal(new TimeSpan(0, 1, 0), raised);
    }

    [Theory]
    [InlineData("16:30", 0, "17:00")]
    [InlineData("09:30", 1, "09:00")]
    public void TimePickerClampsToMinAndMax(string value, int button, string expected)
    {
        TimeSpan? raised = null;
        // Hour24 has no AM/PM buttons, so index 0 is hour up and 1 is hour down. 16:30 plus one
        // hour is 17:30, clamped to MaxTime 17:00; 09:30 minus one hour is 08:30, clamped to
        // MinTime 09:00.
        var cut = Render<BbTimePicker>(p => p.Add(t => t.Format, TimeFormat.Hour24).Add(t => t.Value, TimeSpan.Parse(value))
            .Add(t => t.MinTime, new TimeSpan(9, 0, 0)).Add(t => t.MaxTime, new TimeSpan(17, 0, 0)).Add(t => t.ValueChanged, v => raised = v));
        cut.Find("button").Click();
        Press(cut, button);
        Assert.Equal(TimeSpan.Parse(expected), raised);
    }

    [Fact]
    public void TimePickerNowAndClear()
    {
        TimeSpan? raised = null;
        var cut = Render<BbTimePicker>(p => p.Add(t => t.Format, TimeFormat.Hour24).Add(t => t.ValueChanged, v => raised = v));
        cut.Find("button").Click();
        // Without AM/PM, index 4 is Now and 5 is Clear. Now must be within 1.5 minutes before the
        // test's own clock; Clear raises null and brings back "Select time".
        Press(cut, 4);
        Assert.InRange((DateTime.Now.TimeOfDay - raised!.Value).TotalMinutes, 0, 1.5);
        Press(cut, 5);
        Assert.Null(raised);
        Assert.Equal("Select time", cut.Find("button span").TextContent);
    }

    [Theory]
    [InlineData("#FF0000", 0, 1, 1, "#FF0000")]
    [InlineData("#123456", 210, 0.791, 0.337, "#123456")]
    [InlineData("#11223380", 210, 0.667, 0.2, "#112233")]
    public void ColorUtilsConvertsHexThroughHsvAndBack(string hex, double h, double s, double v, string back)
    {
        // "#123456" is RGB 18, 52, 86. Value is 86/255 ≈ 0.337 and saturation (86 − 18)/86 ≈
        // 0.791. Blue is largest, so hue is 60 × ((18 − 52)/68 + 4) = 210. The nine-character form
        // carries alpha 0x80 = 128, which ToHex leaves out on the way back.
        var (r, g, b, a) = ColorUtils.ParseHex(hex);
        Assert.Equal(hex.Length == 9 ? 128 : null, a);
        var hsv = ColorUtils.RgbToHsv(r, g, b);
        Assert.Equal((h, s, v), (Math.Round(hsv.h), Math.Round(hsv.s, 3), Math.Round(hsv.v, 3)));
        var (r2, g2, b2) = ColorUtils.HsvToRgb(hsv.h, hsv.s, hsv.v);
        Assert.Equal(back, ColorUtils.ToHex(r2, g2, b2));
    }

    [Theory]
    [InlineData("#11223380", true)]
    [InlineData("#1a2", false)]
    [InlineData("123456", false)]
    [InlineData("#12345", false)]
    [InlineData("#GG0000", false)]
    [InlineData("", false)]
    public void ColorUtilsAcceptsOnlyHexColours(string hex, bool valid)
    {
        // The rows accept "#" with eight hex digits and reject three-digit shorthand, a missing
        // "#", five digits, non-hex digits and the empty string.
        Assert.Equal(valid, ColorUtils.IsValidHex(hex));
    }

    // how: the index of the hex, R, G or B input typed into, a preset, or a drag reported by the script.
    [Theory]
    [InlineData("0", "00ff00", ColorFormat.Hex, "#00FF00")]
    [InlineData("0", "#zz0000", ColorFormat.Hex, null)]
    [InlineData("1", "300", ColorFormat.Hex, "#FF0000")]
    [InlineData("3", "255", ColorFormat.RGB, "rgb(255, 0, 255)")]
    [InlineData("preset", "#FF0000", ColorFormat.HSL, "hsl(0, 100%, 50%)")]
    [InlineData("hue", "", ColorFormat.Hex, "#00FFFF")]
    [InlineData("area", "", ColorFormat.Hex, "#804040")]
    public async Task ColorPickerTakesHexRgbPresetsAndDrags(string how, string input, ColorFormat format, string? expected)
    {
        string? raised = null;
        // Every row starts from red. An R of 300 is out of range and red stays FF. B at 255 gives
        // magenta. A hue of 0.5 is 180°, turning red into cyan. The area point (0.5, 0.5) at hue
        // 0, read as half saturation and half value, gives a top channel of 0.5 × 255 ≈ 128 (0x80)
        // and others of 0.25 × 255 ≈ 64 (0x40), so #804040. An invalid hex raises nothing.
        var cut = Render<BbColorPicker>(p => p.Add(c => c.Value, "#FF0000").Add(c => c.Format, format).Add(c => c.ValueChanged, v => raised = v));
        cut.Find("button").Click();
        // A digit string indexes the dialog's inputs; anything else is a preset title or a drag
        // reported by the script.
        if (int.TryParse(how, out var i))
            cut.FindAll("[role=dialog] input")[i].Input(input);
        else if (how == "preset")
            cut.Find($"[role=dialog] button[title='{input}']").Click();
        else
            await cut.InvokeAsync(() => how == "hue" ? cut.Instance.UpdateSliderFromJs("hue", 0.5) : cut.Instance.UpdateAreaFromJs(0.5, 0.5));
        Assert.Equal(expected, raised);
        // raised stays null when the entry is rejected, so the trigger text is checked only after
        // a value was raised.
        if (expected is not null)
            Assert.Equal(expected, cut.Find("button span").TextContent);
    }
}
