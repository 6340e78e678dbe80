/*
 * Implements a popover color picker whose state is held twice: as integer RGB and as HSV doubles
 * plus an alpha fraction. Every accepted edit updates that state and then ends in UpdateColor,
 * which rebuilds RGB from HSV, formats Value per Format, raises ValueChanged and notifies any
 * bound EditContext. The edit can come from the JS-driven area and sliders, the hex, RGB or alpha
 * text boxes, or a preset swatch. OnParametersSet re-parses a changed Value only when it is valid
 * hex, and _previousValue keeps the component from re-parsing its own output. Each time the
 * popover goes from closed to open, after render, the JS module is imported once and bound to the
 * freshly captured elements; DisposeAsync unbinds it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using TorbeMex.Primitives;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace TorbeMex.Components;

/// <summary>
/// An advanced Color Picker (Color Selector) component for Blazor.
/// </summary>
/// <remarks>
/// This component supports pointer and touch interactions via JavaScript interop.
/// Color format can be specified (HEX, RGB, HSL) and custom presets are supported.
/// </remarks>
public class BbColorPicker : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Swatches used when PresetColors is null.
    /// </summary>
    private static readonly string[] DefaultPresets =
    {
        "#000000", "#FFFFFF", "#FF0000", "#00FF00", "#0000FF",
        "#FFFF00", "#FF00FF", "#00FFFF", "#FF6600", "#6600FF",
        "#808080", "#C0C0C0", "#800000", "#008000", "#000080"
    };

    // User parameters (set by consumers)

    /// <summary>
    /// Gets or sets the current color value (two-way bindable).
    /// </summary>
    [Parameter]
    public string Value { get; set; } = "#000000";

    /// <summary>
    /// Gets or sets the callback invoked when the color changes.
    /// </summary>
    [Parameter] public EventCallback<string> ValueChanged { get; set; }

    /// <summary>
    /// Gets or sets the default color value.
    /// </summary>
    [Parameter] public string? DefaultValue { get; set; }

    /// <summary>
    /// Gets or sets the color format for output (Hex, RGB, or HSL).
    /// </summary>
    [Parameter] public ColorFormat Format { get; set; } = ColorFormat.Hex;

    /// <summary>
    /// Gets or sets whether to show the alpha/opacity slider.
    /// </summary>
    [Parameter] public bool ShowAlpha { get; set; }

    /// <summary>
    /// Gets or sets custom preset colors.
    /// </summary>
    [Parameter] public string[]? PresetColors { get; set; }

    /// <summary>
    /// Gets or sets whether to show preset color swatches.
    /// </summary>
    [Parameter] public bool ShowPresets { get; set; } = true;

    /// <summary>
    /// Gets or sets whether to show color input fields.
    /// </summary>
    [Parameter] public bool ShowInputs { get; set; } = true;

    /// <summary>
    /// Gets or sets whether the component is disabled.
    /// </summary>
    [Parameter] public bool Disabled { get; set; }

    /// <summary>
    /// Gets or sets whether the component is required (for accessibility).
    /// Renders with aria-required=true.
    /// </summary>
    [Parameter] public bool Required { get; set; }

    /// <summary>
    /// Gets or sets additional CSS classes to apply to the trigger button.
    /// </summary>
    [Parameter] public string? Class { get; set; }

    /// <summary>
    /// Gets or sets additional HTML attributes to be rendered on the trigger button.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Used only to import the color-picker JS module.
    /// </summary>
    [Inject] private IJSRuntime JS { get; set; } = default!;

    /// <summary>
    /// Paired with ValueExpression in OnParametersSet; both must be present for field-change
    /// notifications.
    /// </summary>
    [CascadingParameter]
    private EditContext? CascadedEditContext { get; set; }

    [Parameter]
    public System.Linq.Expressions.Expression<Func<string>>? ValueExpression { get; set; }

    // Internal state
    private bool _isOpen;
    /// <summary>
    /// Hue in degrees. The hue slider writes 0–360 and the hue thumb divides by 360 to place
    /// itself.
    /// </summary>
    private double _hue;
    /// <summary>
    /// Saturation and brightness are fractions 0–1. They map to the area thumb's x and inverted y.
    /// </summary>
    private double _saturation;
    private double _brightness;
    /// <summary>
    /// Opacity fraction 0–1. It only reaches the output value when ShowAlpha is on.
    /// </summary>
    private double _alpha = 1.0;
    /// <summary>
    /// Integer RGB mirror of the HSV state. ParseValue, HandleRgbInput and UpdateColor keep it in
    /// sync.
    /// </summary>
    private int _r = 0;
    private int _g = 0;
    private int _b = 0;
    /// <summary>
    /// Text shown in the hex box. It is always built from RGB only, so it never carries alpha.
    /// </summary>
    private string _hexInput = "#000000";
    /// <summary>
    /// The last Value parsed or emitted. OnParametersSet compares against it to tell a parent's new
    /// value from an echo of this component's own output.
    /// </summary>
    private string _previousValue;
    /// <summary>
    /// Set together with _editContext only when both the cascaded context and ValueExpression
    /// exist.
    /// </summary>
    private FieldIdentifier _fieldIdentifier;
    private EditContext? _editContext;

    // JS Interop
    private ElementReference _areaRef;
    /// <summary>
    /// Element references are filled during render. They are usable only after a render, which is
    /// why JS binding happens in OnAfterRenderAsync.
    /// </summary>
    private ElementReference _hueRef;
    private ElementReference _alphaRef;
    private IJSObjectReference? _jsModule;
    private DotNetObjectReference<BbColorPicker>? _dotNetRef;
    /// <summary>
    /// Per-instance key passed to every JS call. It lets the module keep and dispose listeners for
    /// several pickers separately. The "N" format is 32 hex digits without hyphens.
    /// </summary>
    private string _pickerId = Guid.NewGuid().ToString("N");
    /// <summary>
    /// Set to true only after every binding call has succeeded. DisposeAsync and re-initialization
    /// check it before calling the JS dispose.
    /// </summary>
    private bool _jsInitialized;
    private bool _disposed;
    /// <summary>
    /// The open state seen at the last render. It lets OnAfterRenderAsync act only on the
    /// closed-to-open transition.
    /// </summary>
    private bool _wasOpen;

    /// <summary>
    /// A non-null but empty PresetColors array renders no swatches at all.
    /// </summary>
    private string[] EffectivePresets => PresetColors ?? DefaultPresets;

    /// <summary>
    /// Gets the current color as hex without alpha (for gradient displays).
    /// </summary>
    private string CurrentColorWithoutAlpha => ColorUtils.ToHex(_r, _g, _b);

    /// <summary>
    /// Gets the display value for the trigger button (includes alpha percentage if not fully opaque).
    /// </summary>
    private string DisplayValue
    {
        // Without ShowAlpha this returns Value unchanged, which may be an RGB or HSL string. With
        // ShowAlpha it returns the hex color plus a percentage, e.g. _alpha 0.5 gives "#FF0000
        // 50%". Full opacity gives the bare hex.
        get
        {
            if (!ShowAlpha)
                return Value;

            var baseHex = ColorUtils.ToHex(_r, _g, _b);
            if (_alpha >= 1.0)
                return baseHex;

            var alphaPct = (int)Math.Round(_alpha * 100);
            return $"{baseHex} {alphaPct}%";
        }
    }

    /// <summary>
    /// The popover's open state is owned here. OpenChanged writes _isOpen through an EventCallback
    /// bound to this component, so the component re-renders and OnAfterRenderAsync can see the
    /// transition. Sequence numbers stay unique across the nested fragments below.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BbPopover>(0);
        builder.AddMultipleAttributes(1, AdditionalAttributes);
        builder.AddComponentParameter(2, "Open", (bool?)_isOpen);
        builder.AddComponentParameter(3, "OpenChanged", EventCallback.Factory.Create<bool>(this, open => _isOpen = open));
        builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(popover =>
        {
            popover.OpenComponent<BbPopoverTrigger>(5);
            popover.AddComponentParameter(6, "AsChild", true);
            popover.AddComponentParameter(7, "ChildContent", (RenderFragment)RenderTrigger);
            popover.CloseComponent();

            popover.OpenComponent<BbPopoverContent>(22);
            popover.AddComponentParameter(23, "Class", "w-[280px] p-4");
            popover.AddComponentParameter(24, "Align", PopoverAlign.Start);
            popover.AddComponentParameter(25, "ChildContent", (RenderFragment)RenderPickerContent);
            popover.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderTrigger(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BbButton>(8);
        builder.AddComponentParameter(9, "Variant", ButtonVariant.Outline);
        builder.AddComponentParameter(10, "Class", ButtonClass);
        builder.AddComponentParameter(11, "Disabled", Disabled);
        // A null value is passed when not required.
        builder.AddComponentParameter(12, "aria-required", Required ? "true" : null);
        builder.AddComponentParameter(13, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(14, "div");
            content.AddAttribute(15, "class", "h-5 w-5 rounded border border-input mr-2");
            // Uses Value directly, so the swatch renders whatever string Format produced,
            // including any alpha.
            content.AddAttribute(16, "style", $"background-color: {Value};");
            content.CloseElement();

            content.OpenElement(18, "span");
            content.AddAttribute(19, "class", "font-mono text-sm");
            content.AddContent(20, DisplayValue);
            content.CloseElement();
        }));
        builder.CloseComponent();
    }

    private void RenderPickerContent(RenderTreeBuilder builder)
    {
        var culture = CultureInfo.InvariantCulture;

        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "space-y-4");

        // Saturation / brightness area
        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "class", "relative h-[150px] w-full rounded-md cursor-crosshair overflow-hidden touch-none");
        // A bottom-to-top black fade over a white-to-pure-hue horizontal gradient. Horizontal
        // position therefore reads as saturation and vertical as brightness. InvariantCulture
        // keeps a dot decimal separator in the CSS under any thread culture.
        builder.AddAttribute(30, "style",
            $"background: linear-gradient(to top, #000, transparent), linear-gradient(to right, #fff, hsl({_hue.ToString("0.##", culture)}, 100%, 50%));");
        builder.AddElementReferenceCapture(31, element => _areaRef = element);
        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "absolute h-4 w-4 border-2 border-white rounded-full shadow-md -translate-x-1/2 -translate-y-1/2 pointer-events-none");
        // Brightness 1 sits at the top. For example, saturation 0.25 and brightness 0.8 place the
        // thumb at left 25%, top 20%.
        builder.AddAttribute(34, "style",
            $"left: {(_saturation * 100).ToString("0.##", culture)}%; top: {((1 - _brightness) * 100).ToString("0.##", culture)}%;");
        builder.CloseElement();
        builder.CloseElement();

        // Hue slider
        builder.OpenElement(36, "div");
        builder.AddAttribute(37, "class", "space-y-2");
        builder.OpenElement(38, "div");
        builder.AddAttribute(39, "class", "relative h-3 w-full rounded-md cursor-pointer touch-none");
        builder.AddAttribute(40, "style", "background: linear-gradient(to right, #f00 0%, #ff0 17%, #0f0 33%, #0ff 50%, #00f 67%, #f0f 83%, #f00 100%);");
        builder.AddElementReferenceCapture(41, element => _hueRef = element);
        builder.OpenElement(42, "div");
        builder.AddAttribute(43, "class", "absolute top-1/2 h-5 w-2 bg-white border border-input rounded shadow-sm -translate-x-1/2 -translate-y-1/2 pointer-events-none");
        // Hue 180 places the thumb at 50%.
        builder.AddAttribute(44, "style", $"left: {(_hue / 360 * 100).ToString("0.##", culture)}%;");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Alpha slider
        if (ShowAlpha)
        {
            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "space-y-2");
            builder.OpenElement(47, "div");
            builder.AddAttribute(48, "class", "relative h-3 w-full rounded-md cursor-pointer touch-none");
            // A gradient from transparent to the current opaque color, layered over a small SVG
            // checkerboard so transparency is visible.
            builder.AddAttribute(49, "style",
                $"background: linear-gradient(to right, transparent, {CurrentColorWithoutAlpha}), url('data:image/svg+xml,<svg xmlns=%22http://www.w3.org/2000/svg%22 width=%2216%22 height=%2216%22 fill-opacity=%22.1%22><rect x=%220%22 y=%220%22 width=%228%22 height=%228%22 fill=%22%23000%22/><rect x=%228%22 y=%228%22 width=%228%22 height=%228%22 fill=%22%23000%22/></svg>');");
            builder.AddElementReferenceCapture(50, element => _alphaRef = element);
            builder.OpenElement(51, "div");
            builder.AddAttribute(52, "class", "absolute top-1/2 h-5 w-2 bg-white border border-input rounded shadow-sm -translate-x-1/2 -translate-y-1/2 pointer-events-none");
            builder.AddAttribute(53, "style", $"left: {(_alpha * 100).ToString("0.##", culture)}%;");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        // Inputs
        if (ShowInputs)
        {
            builder.OpenElement(54, "div");
            builder.AddAttribute(55, "class", "flex gap-2");
            builder.OpenElement(56, "div");
            builder.AddAttribute(57, "class", "h-10 w-10 rounded-md border border-input flex-shrink-0");
            builder.AddAttribute(58, "style", $"background-color: {Value};");
            builder.CloseElement();
            builder.OpenElement(60, "div");
            builder.AddAttribute(61, "class", "flex-1");
            builder.OpenComponent<BbInput>(62);
            // Shows the RGB hex without alpha. Edits go through HandleHexInput, which ignores text
            // that is not valid hex.
            builder.AddComponentParameter(63, "Value", _hexInput);
            builder.AddComponentParameter(64, "ValueChanged", EventCallback.Factory.Create<string>(this, HandleHexInput));
            builder.AddComponentParameter(65, "Class", "font-mono text-sm");
            builder.AddComponentParameter(66, "Placeholder", "#000000");
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(67, "div");
            // A fourth column is added only for the alpha box.
            builder.AddAttribute(68, "class", $"grid {(ShowAlpha ? "grid-cols-4" : "grid-cols-3")} gap-2");

            builder.OpenElement(69, "div");
            builder.AddMarkupContent(70, "<label class=\"text-xs text-muted-foreground\">R</label>");
            builder.OpenComponent<BbInput>(71);
            builder.AddComponentParameter(72, "Value", _r.ToString());
            builder.AddComponentParameter(73, "ValueChanged", EventCallback.Factory.Create<string>(this, v => HandleRgbInput(v, 'r')));
            builder.AddComponentParameter(74, "Class", "text-sm text-center");
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(76, "div");
            builder.AddMarkupContent(77, "<label class=\"text-xs text-muted-foreground\">G</label>");
            builder.OpenComponent<BbInput>(78);
            builder.AddComponentParameter(79, "Value", _g.ToString());
            builder.AddComponentParameter(80, "ValueChanged", EventCallback.Factory.Create<string>(this, v => HandleRgbInput(v, 'g')));
            builder.AddComponentParameter(81, "Class", "text-sm text-center");
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(83, "div");
            builder.AddMarkupContent(84, "<label class=\"text-xs text-muted-foreground\">B</label>");
            builder.OpenComponent<BbInput>(85);
            builder.AddComponentParameter(86, "Value", _b.ToString());
            builder.AddComponentParameter(87, "ValueChanged", EventCallback.Factory.Create<string>(this, v => HandleRgbInput(v, 'b')));
            builder.AddComponentParameter(88, "Class", "text-sm text-center");
            builder.CloseComponent();
            builder.CloseElement();

            if (ShowAlpha)
            {
                builder.OpenElement(89, "div");
                builder.AddMarkupContent(90, "<label class=\"text-xs text-muted-foreground\">A</label>");
                builder.OpenComponent<BbInput>(91);
                // Shows alpha as a rounded percentage. HandleAlphaInput accepts it back with or
                // without the trailing %.
                builder.AddComponentParameter(92, "Value", $"{(int)Math.Round(_alpha * 100)}%");
                builder.AddComponentParameter(93, "ValueChanged", EventCallback.Factory.Create<string>(this, HandleAlphaInput));
                builder.AddComponentParameter(94, "Class", "text-sm text-center");
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        // Presets
        if (ShowPresets)
        {
            builder.OpenElement(95, "div");
            builder.AddAttribute(96, "class", "space-y-2");
            builder.AddMarkupContent(97, "<span class=\"text-xs text-muted-foreground\">Presets</span>");
            builder.OpenElement(98, "div");
            builder.AddAttribute(99, "class", "flex flex-wrap gap-1");
            foreach (var preset in EffectivePresets)
            {
                builder.OpenElement(100, "button");
                builder.AddAttribute(101, "type", "button");
                builder.AddAttribute(102, "class", "h-6 w-6 rounded border border-input cursor-pointer hover:scale-110 transition-transform focus-visible:outline-none focus-visible:ring-2 focus-visible:ring-ring");
                builder.AddAttribute(103, "style", $"background-color: {preset};");
                // Each button captures its own loop variable, so a click selects that button's
                // preset.
                builder.AddAttribute(104, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectPreset(preset)));
                builder.AddAttribute(105, "title", preset);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// A DefaultValue that is not valid hex is ignored. If Value is also not valid hex, ParseValue
    /// changes nothing and the state stays at the field initializers: black with alpha 1.
    /// </summary>
    protected override void OnInitialized()
    {
        if (DefaultValue != null && ColorUtils.IsValidHex(DefaultValue))
        {
            Value = DefaultValue;
        }
        ParseValue(Value);
        _previousValue = Value;
    }

    /// <summary>
    /// Only valid-hex values are re-parsed. A parent echoing the value this component just emitted
    /// matches _previousValue and is skipped. Re-deriving HSV from integer RGB would otherwise move
    /// the slider positions to rounded values.
    /// </summary>
    protected override void OnParametersSet()
    {
        // Track external value changes (when parent re-renders with a new bound value)
        if (Value != _previousValue && ColorUtils.IsValidHex(Value))
        {
            ParseValue(Value);
            _previousValue = Value;
        }

        // Set up EditContext integration
        if (CascadedEditContext != null && ValueExpression != null)
        {
            _editContext = CascadedEditContext;
            _fieldIdentifier = FieldIdentifier.Create(ValueExpression);
        }
    }

    /// <summary>
    /// Binds JS only on the render where the popover has just opened, because that render captured
    /// the area and slider elements. _wasOpen is updated on every render so the next open is
    /// detected again.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (_isOpen && !_wasOpen)
        {
            await InitializeJsAsync();
        }
        _wasOpen = _isOpen;
    }

    /// <summary>
    /// Runs on every open. Earlier bindings under _pickerId are released first. The module is
    /// imported once and reused, and one DotNetObjectReference serves all bindings. The alpha
    /// slider is bound only when ShowAlpha is on. Any of the caught exceptions leaves
    /// _jsInitialized false.
    /// </summary>
    private async Task InitializeJsAsync()
    {
        if (_disposed) return;

        try
        {
            // Dispose previous instance so stale element listeners don't linger
            if (_jsModule is not null && _jsInitialized)
            {
                await _jsModule.InvokeVoidAsync("dispose", _pickerId);
                _jsInitialized = false;
            }

            if (_jsModule is null)
            {
                _jsModule = await JS.InvokeAsync<IJSObjectReference>("import",
                    "./_content/TorbeMex.Components/js/color-picker.js");
            }

            _dotNetRef ??= DotNetObjectReference.Create(this);

            await _jsModule.InvokeVoidAsync("initializeArea", _areaRef, _dotNetRef, _pickerId);
            await _jsModule.InvokeVoidAsync("initializeSlider", _hueRef, _dotNetRef, _pickerId, "hue");

            if (ShowAlpha)
            {
                await _jsModule.InvokeVoidAsync("initializeSlider", _alphaRef, _dotNetRef, _pickerId, "alpha");
            }

            _jsInitialized = true;
        }
        catch (JSDisconnectedException) { } // circuit gone — expected during navigation
        catch (System.Threading.Tasks.TaskCanceledException) { } // JS call aborted — expected during navigation
        catch (ObjectDisposedException) { } // component disposed — expected during navigation
        catch (InvalidOperationException) { } // disposed during JS call — expected during navigation
    }

    /// <summary>
    /// Called by JS with fractions, clamped to 0–1 (e.g. 1.2 becomes 1). Hue and alpha are
    /// untouched, and the new color is emitted through UpdateColor.
    /// </summary>
    [JSInvokable]
    public async Task UpdateAreaFromJs(double satPct, double brightPct)
    {
        if (_disposed) return;
        _saturation = Math.Max(0, Math.Min(1, satPct));
        _brightness = Math.Max(0, Math.Min(1, brightPct));
        await UpdateColor();
    }

    /// <summary>
    /// Values are clamped to 0–1; "hue" scales to degrees, so 0.5 becomes 180. Any other type
    /// changes no state but still re-emits the current color.
    /// </summary>
    [JSInvokable]
    public async Task UpdateSliderFromJs(string type, double pct)
    {
        if (_disposed) return;
        pct = Math.Max(0, Math.Min(1, pct));

        if (type == "hue")
        {
            _hue = pct * 360;
        }
        else if (type == "alpha")
        {
            _alpha = pct;
        }

        await UpdateColor();
    }

    /// <summary>
    /// Invalid hex returns without touching state. An alpha byte becomes a fraction, e.g. 128 gives
    /// about 0.502; no alpha gives 1. This does not raise ValueChanged, so callers follow it with
    /// UpdateColor.
    /// </summary>
    private void ParseValue(string hex)
    {
        if (!ColorUtils.IsValidHex(hex)) return;

        var (r, g, b, a) = ColorUtils.ParseHex(hex);

        _r = r;
        _g = g;
        _b = b;
        _alpha = a.HasValue ? a.Value / 255.0 : 1.0;

        var (h, s, v) = ColorUtils.RgbToHsv(r, g, b);
        _hue = h;
        _saturation = s;
        _brightness = v;
        _hexInput = ColorUtils.ToHex(_r, _g, _b);
    }

    /// <summary>
    /// HSV is the source here. RGB is recomputed from it, so edits made in RGB also pass through
    /// HSV first. An alpha of 0.5 becomes 128, since Math.Round(127.5) rounds to even. HSL
    /// lightness is V·(1−S/2); S=1, V=1 gives L=0.5.
    /// </summary>
    private async Task UpdateColor()
    {
        var (r, g, b) = ColorUtils.HsvToRgb(_hue, _saturation, _brightness);
        _r = r;
        _g = g;
        _b = b;

        int? alphaInt = ShowAlpha ? (int)Math.Round(_alpha * 255) : null;
        var newValue = Format switch
        {
            ColorFormat.RGB => ColorUtils.ToRgbString(r, g, b, alphaInt),
            ColorFormat.HSL => ColorUtils.ToHslString(_hue, HslSaturation(_saturation, _brightness),
                _brightness * (1 - _saturation / 2), alphaInt),
            _ => ColorUtils.ToHex(r, g, b, alphaInt)
        };
        _hexInput = ColorUtils.ToHex(r, g, b);

        // Update previous value to prevent OnParametersSet from re-parsing
        _previousValue = newValue;

        Value = newValue;
        await ValueChanged.InvokeAsync(newValue);

        // Notify EditContext of change
        if (_editContext != null && ValueExpression != null && _fieldIdentifier.FieldName != null)
        {
            _editContext.NotifyFieldChanged(_fieldIdentifier);
        }

        StateHasChanged();
    }

    /// <summary>
    /// Converts an HSV saturation to the matching HSL saturation.
    /// </summary>
    private static double HslSaturation(double saturation, double brightness)
    {
        var lightness = brightness * (1 - saturation / 2);
        return lightness <= 0 || lightness >= 1
            ? 0
            : (brightness - lightness) / Math.Min(lightness, 1 - lightness);
    }

    /// <summary>
    /// Adds a missing "#" before validating, so "FF0000" is accepted as "#FF0000". Any alpha the
    /// parsed hex carries replaces _alpha before the value is re-emitted.
    /// </summary>
    private async Task HandleHexInput(string value)
    {
        if (string.IsNullOrEmpty(value)) return;

        var hex = value.StartsWith("#") ? value : "#" + value;
        if (!ColorUtils.IsValidHex(hex)) return;

        ParseValue(hex);
        await UpdateColor();
    }

    /// <summary>
    /// Non-numeric text is ignored. Out-of-range numbers are clamped, so "300" becomes 255 and "-5"
    /// becomes 0. HSV is then rebuilt from all three channels, because UpdateColor derives RGB from
    /// HSV.
    /// </summary>
    private async Task HandleRgbInput(string value, char component)
    {
        if (!int.TryParse(value, out var intValue)) return;
        intValue = Math.Max(0, Math.Min(255, intValue));

        switch (component)
        {
            case 'r': _r = intValue; break;
            case 'g': _g = intValue; break;
            case 'b': _b = intValue; break;
        }

        var (h, s, v) = ColorUtils.RgbToHsv(_r, _g, _b);
        _hue = h;
        _saturation = s;
        _brightness = v;

        await UpdateColor();
    }

    /// <summary>
    /// An invalid preset string leaves the state unchanged, but UpdateColor still re-emits the
    /// current color.
    /// </summary>
    private async Task SelectPreset(string color)
    {
        ParseValue(color);
        await UpdateColor();
    }

    /// <summary>
    /// Only trailing % signs are removed. "50%" sets 0.5 and "150" clamps to 1.0. Non-integer text
    /// such as "50.5" fails to parse and is ignored.
    /// </summary>
    private async Task HandleAlphaInput(string value)
    {
        if (string.IsNullOrEmpty(value)) return;

        // Remove % sign if present
        value = value.TrimEnd('%');

        if (!int.TryParse(value, out var intValue)) return;

        _alpha = Math.Max(0, Math.Min(1, intValue / 100.0));
        await UpdateColor();
    }

    /// <summary>
    /// The consumer's Class comes last in the list.
    /// </summary>
    private string ButtonClass => ClassNames.cn(
        "w-[180px] justify-start",
        Disabled ? "opacity-50 pointer-events-none" : null,
        Class);

    /// <summary>
    /// _disposed is set first so pending JS callbacks and initialization return early. JS cleanup
    /// errors are swallowed. The DotNetObjectReference is released whether or not the JS side was
    /// initialized.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        _disposed = true;
        if (_jsModule is not null && _jsInitialized)
        {
            try
            {
                await _jsModule.InvokeVoidAsync("dispose", _pickerId);
                await _jsModule.DisposeAsync();
            }
            catch
            {
                // Component disposed - ignore cleanup errors
            }
        }
        _dotNetRef?.Dispose();
    }
}
