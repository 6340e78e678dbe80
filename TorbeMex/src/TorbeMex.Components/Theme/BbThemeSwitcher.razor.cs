/*
 * Renders a popover whose icon-button trigger opens a panel for picking the base and primary
 * colors, a corner radius and light or dark mode, all read from and written to the injected
 * ThemeService. On each render the panel reads the service's current values to mark the selected
 * chip or button. Each click awaits a ThemeService setter instead of changing local fields, so the
 * only local state is whether the popover is open. The component subscribes to OnThemeChanged in
 * OnInitialized and re-renders through the dispatcher whenever it fires, and Dispose removes that
 * handler. After the first render it initializes the service if that has not happened yet.
 * ColorLayout chooses between one combined palette and separate base and primary sections.
 */
using TorbeMex.Icons.Lucide.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Globalization;

namespace TorbeMex.Components;

/// <summary>
/// Pre-built theme switcher: a popover with base/primary color swatches, radius presets,
/// and a light/dark mode toggle. Backed by <see cref="ThemeService"/>.
/// </summary>
public class BbThemeSwitcher : ComponentBase, IDisposable
{
    /// <summary>
    /// Feeds the popover's Open parameter and is updated by its OpenChanged callback, so re-renders
    /// caused by theme changes pass along the popover's latest open state.
    /// </summary>
    private bool isOpen;

    // shadcn-canonical base/radius swatch values.
    private static readonly double[] radiusOptions = [0, 0.3, 0.5, 0.75, 1.0];
    /// <summary>
    /// Order matters: CurrentBaseSwatch falls back to the first entry when no entry matches the
    /// service's BaseColor.
    /// </summary>
    private static readonly ColorInfo<BaseColor>[] baseColors =
    [
        new("Zinc",    "oklch(0.552 0.016 285.94)", BaseColor.Zinc),
        new("Slate",   "oklch(0.554 0.046 257.42)", BaseColor.Slate),
        new("Stone",   "oklch(0.553 0.013 58.07)",  BaseColor.Stone),
        new("Gray",    "oklch(0.551 0.027 264.36)", BaseColor.Gray),
        new("Neutral", "oklch(0.556 0 0)",          BaseColor.Neutral),
    ];

    /// <summary>
    /// Has no Default entry. The grouped layout renders a separate Default chip, and the combined
    /// layout reaches Default by clicking a base-color chip.
    /// </summary>
    private static readonly ColorInfo<PrimaryColor>[] primaryColors =
    [
        new("Red",     "oklch(0.577 0.245 27.33)",  PrimaryColor.Red),
        new("Rose",    "oklch(0.585 0.22 3.96)",    PrimaryColor.Rose),
        new("Orange",  "oklch(0.705 0.213 47.60)",  PrimaryColor.Orange),
        new("Amber",   "oklch(0.769 0.188 70.08)",  PrimaryColor.Amber),
        new("Yellow",  "oklch(0.852 0.199 91.94)",  PrimaryColor.Yellow),
        new("Lime",    "oklch(0.768 0.233 130.85)", PrimaryColor.Lime),
        new("Green",   "oklch(0.627 0.194 149.21)", PrimaryColor.Green),
        new("Emerald", "oklch(0.596 0.145 163.23)", PrimaryColor.Emerald),
        new("Teal",    "oklch(0.627 0.134 184.13)", PrimaryColor.Teal),
        new("Cyan",    "oklch(0.655 0.151 207.08)", PrimaryColor.Cyan),
        new("Sky",     "oklch(0.588 0.158 241.97)", PrimaryColor.Sky),
        new("Blue",    "oklch(0.546 0.245 262.88)", PrimaryColor.Blue),
        new("Indigo",  "oklch(0.488 0.243 264.38)", PrimaryColor.Indigo),
        new("Violet",  "oklch(0.541 0.281 293.01)", PrimaryColor.Violet),
        new("Purple",  "oklch(0.553 0.261 301.92)", PrimaryColor.Purple),
        new("Fuchsia", "oklch(0.591 0.293 322.90)", PrimaryColor.Fuchsia),
        new("Pink",    "oklch(0.592 0.249 0.58)",   PrimaryColor.Pink),
    ];

    private const string SectionClass = "px-4 py-2 space-y-2";
    private const string ChipGridClass = "grid grid-cols-3 gap-1.5";
    /// <summary>
    /// These two classes are shared by the color chips, the radius buttons and the mode buttons, so
    /// every pressed control in the panel looks the same.
    /// </summary>
    private const string SelectedClass = "border-foreground bg-accent";
    private const string UnselectedClass = "border-input hover:bg-accent/50";

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        builder.OpenComponent<BbPopover>(0);
        builder.AddMultipleAttributes(1, AdditionalAttributes);
        builder.AddComponentParameter(2, "Open", (bool?)isOpen);
        // The callback is created with this component as receiver, so the component re-renders
        // after the popover reports a new open state.
        builder.AddComponentParameter(3, "OpenChanged", EventCallback.Factory.Create<bool>(this, value => isOpen = value));
        builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(popover =>
        {
            popover.OpenComponent<BbPopoverTrigger>(0);
            // With AsChild set, the button from RenderTrigger is used as the trigger element.
            popover.AddComponentParameter(1, "AsChild", true);
            popover.AddComponentParameter(2, "ChildContent", (RenderFragment)RenderTrigger);
            popover.CloseComponent();

            popover.OpenComponent<BbPopoverContent>(3);
            // The fixed width and zero padding come first, so a caller's PopoverContentClass is
            // merged after them.
            popover.AddComponentParameter(4, "Class", ClassNames.cn("w-[340px] p-0", PopoverContentClass));
            popover.AddComponentParameter(5, "Align", Align);
            popover.AddComponentParameter(6, "Strategy", Strategy);
            popover.AddComponentParameter(7, "ChildContent", (RenderFragment)RenderPanel);
            popover.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Size is always Icon whatever the caller passes. The localized aria-label is the button's
    /// only accessible name, because it shows just an icon.
    /// </summary>
    private void RenderTrigger(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BbButton>(0);
        builder.AddComponentParameter(1, "Variant", Variant);
        builder.AddComponentParameter(2, "Size", ButtonSize.Icon);
        builder.AddComponentParameter(3, "Class", TriggerClass);
        builder.AddComponentParameter(4, "aria-label", Localizer["Theme.Switcher.Label"]);
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(icon =>
        {
            icon.OpenComponent<LucideIcon>(0);
            icon.AddComponentParameter(1, "Name", "paintbrush");
            icon.AddComponentParameter(2, "Class", "h-4 w-4");
            icon.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Top-level pieces use sequence numbers 8 to 16. The two layout branches use different numbers
    /// (9 versus 10 to 12), so switching ColorLayout replaces those regions instead of diffing one
    /// layout against the other.
    /// </summary>
    private void RenderPanel(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "p-4 pb-1");
        builder.OpenElement(2, "p");
        builder.AddAttribute(3, "class", "text-sm font-semibold leading-none");
        builder.AddContent(4, Localizer["Theme.Switcher.Title"]);
        builder.CloseElement();
        builder.OpenElement(5, "p");
        builder.AddAttribute(6, "class", "mt-1 text-xs text-muted-foreground");
        builder.AddContent(7, Localizer["Theme.Switcher.Description"]);
        builder.CloseElement();
        builder.CloseElement();

        RenderSeparator(builder, 8);

        // In the combined layout a gray chip counts as selected only while PrimaryColor is
        // Default. Example: with BaseColor Slate and PrimaryColor Blue, only the Blue chip is
        // pressed and no gray is.
        if (ColorLayout == ThemeSwitcherColorLayout.Combined)
        {
            RenderSection(builder, 9, SectionClass, Localizer["Theme.Color"], ChipGridClass, items =>
            {
                foreach (var color in baseColors)
                {
                    // Each lambda captures its own iteration's color, because C# foreach variables
                    // are fresh per iteration. A gray chip goes through
                    // OnCombinedBaseSelectedAsync, so it also clears any primary override.
                    items.AddContent(0, ColorChip(color.Label, color.Swatch,
                        ThemeService.PrimaryColor == PrimaryColor.Default && ThemeService.BaseColor == color.Value,
                        () => OnCombinedBaseSelectedAsync(color.Value)));
                }

                foreach (var color in primaryColors)
                {
                    items.AddContent(1, ColorChip(color.Label, color.Swatch,
                        ThemeService.PrimaryColor == color.Value,
                        () => ThemeService.SetPrimaryColorAsync(color.Value)));
                }
            });
        }
        else
        {
            RenderSection(builder, 10, SectionClass, Localizer["Theme.BaseColor"], ChipGridClass, items =>
            {
                foreach (var color in baseColors)
                {
                    // In the grouped layout, a base chip's pressed state depends only on
                    // BaseColor, whatever primary is chosen.
                    items.AddContent(0, ColorChip(color.Label, color.Swatch,
                        ThemeService.BaseColor == color.Value,
                        () => ThemeService.SetBaseColorAsync(color.Value)));
                }
            });

            RenderSeparator(builder, 11);

            RenderSection(builder, 12, SectionClass, Localizer["Theme.PrimaryColor"], ChipGridClass, items =>
            {
                // The Default chip's dot shows the current base color's swatch, taken from
                // CurrentBaseSwatch.
                items.AddContent(0, ColorChip(Localizer["Theme.Default"], CurrentBaseSwatch,
                    ThemeService.PrimaryColor == PrimaryColor.Default,
                    () => ThemeService.SetPrimaryColorAsync(PrimaryColor.Default)));

                foreach (var color in primaryColors)
                {
                    items.AddContent(1, ColorChip(color.Label, color.Swatch,
                        ThemeService.PrimaryColor == color.Value,
                        () => ThemeService.SetPrimaryColorAsync(color.Value)));
                }
            });
        }

        RenderSeparator(builder, 13);

        RenderSection(builder, 14, SectionClass, Localizer["Theme.Radius"], "flex gap-1.5", items =>
        {
            foreach (var radius in radiusOptions)
            {
                // Compares with a 0.001 tolerance instead of ==, so a stored radius such as
                // 0.7500001 still marks the 0.75 button as pressed.
                var isSelected = Math.Abs(ThemeService.Radius - radius) < 0.001;
                items.OpenElement(0, "button");
                items.AddAttribute(1, "type", "button");
                items.AddAttribute(2, "class", ClassNames.cn(
                    "flex-1 rounded-md border px-2 py-1.5 text-xs text-center transition-colors focus-visible:outline-none focus-visible:ring-2 focus-visible:ring-ring",
                    isSelected ? SelectedClass : UnselectedClass));
                // radius is captured per iteration, so each button sends its own value.
                items.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnRadiusSelected(radius)));
                // bool.ToString gives "True" or "False", so it is lowercased to the "true" or
                // "false" form that aria-pressed expects.
                items.AddAttribute(4, "aria-pressed", isSelected.ToString().ToLowerInvariant());
                // The "0.0##" format with invariant culture always gives a dot and at least one
                // decimal: 0 becomes "0.0", 0.3 becomes "0.3", 0.75 becomes "0.75" and 1.0 becomes
                // "1.0".
                items.AddContent(5, radius.ToString("0.0##", CultureInfo.InvariantCulture));
                items.CloseElement();
            }
        });

        RenderSeparator(builder, 15);

        RenderSection(builder, 16, "px-4 pt-2 pb-4 space-y-2", Localizer["Theme.Mode"], "grid grid-cols-2 gap-1.5", items =>
        {
            // Exactly one of these two buttons is pressed at a time, because each compares
            // IsDarkMode to its own flag.
            RenderModeButton(items, 0, false, "sun", Localizer["Theme.Light"]);
            RenderModeButton(items, 1, true, "moon", Localizer["Theme.Dark"]);
        });
    }

    /// <summary>
    /// The region lets the inner sequence numbers start at 0, while the caller's number alone
    /// places the separator among its siblings.
    /// </summary>
    private static void RenderSeparator(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<BbSeparator>(0);
        builder.AddComponentParameter(1, "Class", "my-2");
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Emits a heading paragraph followed by a container with listClass, into which the items
    /// fragment is rendered. The region isolates these fixed sequence numbers from the caller's.
    /// </summary>
    private static void RenderSection(RenderTreeBuilder builder, int sequence, string sectionClass, string heading, string listClass, RenderFragment items)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", sectionClass);
        builder.OpenElement(2, "p");
        builder.AddAttribute(3, "class", "text-xs font-medium text-muted-foreground");
        builder.AddContent(4, heading);
        builder.CloseElement();
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", listClass);
        builder.AddContent(7, items);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void RenderModeButton(RenderTreeBuilder builder, int sequence, bool dark, string iconName, string label)
    {
        var isSelected = ThemeService.IsDarkMode == dark;
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", ClassNames.cn(
            "inline-flex items-center justify-center gap-1.5 rounded-md border px-3 py-1.5 text-xs font-medium transition-colors focus-visible:outline-none focus-visible:ring-2 focus-visible:ring-ring",
            isSelected ? SelectedClass : UnselectedClass));
        // Sets the mode explicitly to this button's value rather than toggling, so clicking the
        // already-pressed button keeps the mode as it is.
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnModeSelected(dark)));
        builder.AddAttribute(4, "aria-pressed", isSelected.ToString().ToLowerInvariant());
        builder.OpenComponent<LucideIcon>(5);
        builder.AddComponentParameter(6, "Name", iconName);
        builder.AddComponentParameter(7, "Class", "h-3.5 w-3.5");
        builder.CloseComponent();
        builder.AddContent(8, label);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Injected localizer for UI strings ("Theme.Switcher.Title", etc.).
    /// </summary>
    [Inject] private IBbLocalizer Localizer { get; set; } = default!;

    [Inject] private ThemeService ThemeService { get; set; } = default!;

    /// <summary>
    /// Trigger button variant. Default: Outline.
    /// </summary>
    [Parameter]
    public ButtonVariant Variant { get; set; } = ButtonVariant.Outline;

    /// <summary>
    /// Additional CSS classes for the trigger button.
    /// </summary>
    [Parameter]
    public string? TriggerClass { get; set; }

    /// <summary>
    /// Additional HTML attributes applied to the popover.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Additional CSS classes for the popover content panel.
    /// </summary>
    [Parameter]
    public string? PopoverContentClass { get; set; }

    /// <summary>
    /// Popover alignment relative to the trigger. Default: End.
    /// </summary>
    [Parameter]
    public Primitives.PopoverAlign Align { get; set; } = Primitives.PopoverAlign.End;

    /// <summary>
    /// Positioning strategy for the popover.
    /// </summary>
    [Parameter]
    public Primitives.PositioningStrategy Strategy { get; set; }

    /// <summary>
    /// Picker layout for the color section. <see cref="ThemeSwitcherColorLayout.Grouped"/>
    /// (default) shows separate Base + Primary pickers. <see cref="ThemeSwitcherColorLayout.Combined"/>
    /// shows one unified palette (grays = Base, color families = full --primary override).
    /// </summary>
    [Parameter]
    public ThemeSwitcherColorLayout ColorLayout { get; set; }

    protected override void OnInitialized()
    {
        // Must stay paired with the unsubscribe in Dispose; otherwise the service's event keeps a
        // reference to this component after it is removed.
        ThemeService.OnThemeChanged += HandleThemeChanged;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Runs only once, after the first render, and only if the service has not been initialized
        // elsewhere. StateHasChanged then redraws the panel with the values loaded during
        // initialization.
        if (firstRender && !ThemeService.IsInitialized)
        {
            await ThemeService.InitializeAsync();
            StateHasChanged();
        }
    }

    /// <summary>
    /// Returns a fragment rather than writing directly, so the section loops can add each chip as
    /// one content item. A selected chip draws its swatch with a border and a check icon. An
    /// unselected chip draws a plain colored dot.
    /// </summary>
    private RenderFragment ColorChip(string label, string swatch, bool isSelected, Func<Task> onClick) => builder =>
    {
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", ClassNames.cn("inline-flex items-center gap-1.5 rounded-md border px-2 py-1.5 text-xs transition-colors",
            isSelected ? SelectedClass : UnselectedClass));
        // Wrapping onClick in an EventCallback with this component as receiver makes the component
        // re-render once the awaited setter's task completes.
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddAttribute(4, "aria-pressed", isSelected.ToString().ToLowerInvariant());
        if (isSelected)
        {
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", "flex h-4 w-4 shrink-0 items-center justify-center rounded-full border-2 border-foreground");
            // The swatch string is inserted as-is into the inline background-color style.
            builder.AddAttribute(7, "style", "background-color: " + swatch + ";");
            builder.OpenComponent<LucideIcon>(8);
            builder.AddComponentParameter(9, "Name", "check");
            builder.AddComponentParameter(10, "Class", "h-2.5 w-2.5 text-white");
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(11, "span");
            builder.AddAttribute(12, "class", "h-4 w-4 shrink-0 rounded-full");
            builder.AddAttribute(13, "style", "background-color: " + swatch + ";");
            builder.CloseElement();
        }
        builder.AddContent(14, label);
        builder.CloseElement();
    };

    /// <summary>
    /// Combined-mode base-color selection: resets the primary override to the
    /// theme's native primary (Default), then applies the chosen base color.
    /// </summary>
    private async Task OnCombinedBaseSelectedAsync(BaseColor value)
    {
        // The two calls are awaited in sequence, so the base color is applied only after the
        // primary reset has completed.
        await ThemeService.SetPrimaryColorAsync(PrimaryColor.Default);
        await ThemeService.SetBaseColorAsync(value);
    }

    private async Task OnRadiusSelected(double value)
    {
        await ThemeService.SetRadiusAsync(value);
    }

    private async Task OnModeSelected(bool dark)
    {
        // Unlike the toggle-style behavior of a single button, this passes the target mode, so
        // repeated clicks are idempotent.
        await ThemeService.SetDarkModeAsync(dark);
    }

    private void HandleThemeChanged()
    {
        // InvokeAsync runs StateHasChanged on the component's dispatcher, so the event may be
        // raised from outside this component's render context.
        InvokeAsync(StateHasChanged);
    }

    public void Dispose()
    {
        // Detaches the handler so the service stops calling StateHasChanged on a component that
        // has been removed.
        ThemeService.OnThemeChanged -= HandleThemeChanged;
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Searches baseColors linearly for the service's BaseColor. If nothing matches, it returns the
    /// first entry's swatch instead of failing.
    /// </summary>
    private string CurrentBaseSwatch
    {
        get
        {
            foreach (var c in baseColors)
            {
                if (c.Value == ThemeService.BaseColor) return c.Swatch;
            }
            return baseColors[0].Swatch;
        }
    }

    /// <summary>
    /// An immutable triple of display label, CSS swatch string and enum value. The constraint
    /// limits TColor to enum types such as BaseColor and PrimaryColor.
    /// </summary>
    private sealed class ColorInfo<TColor>
        where TColor : struct, System.Enum
    {
        public ColorInfo(string label, string swatch, TColor value)
        {
            Label = label;
            Swatch = swatch;
            Value = value;
        }

        public string Label { get; }

        public string Swatch { get; }

        public TColor Value { get; }
    }
}
