using System.Globalization;
using Microsoft.JSInterop;

namespace TorbeMex.Components;

/// <summary>
/// The page's theme: dark mode, primary and base colour, and corner radius. Each choice is stored
/// in the browser's localStorage and applied to the &lt;html&gt; element by js/theme.js: the
/// <c>dark</c> class, the <c>data-primary-color</c> and <c>data-base-color</c> attributes (lower-case
/// enum names) and the <c>--radius</c> variable in rem.
/// </summary>
public class ThemeService(IJSRuntime js)
{
    private IJSObjectReference? module;

    /// <summary>Gets whether dark mode is on.</summary>
    public bool IsDarkMode { get; private set; }

    /// <summary>Gets whether the stored theme has been loaded.</summary>
    public bool IsInitialized { get; private set; }

    /// <summary>Gets the primary colour.</summary>
    public PrimaryColor PrimaryColor { get; private set; }

    /// <summary>Gets the base (gray) colour.</summary>
    public BaseColor BaseColor { get; private set; } = BaseColor.Neutral;

    /// <summary>Gets the corner radius in rem.</summary>
    public double Radius { get; private set; } = 0.5;

    /// <summary>Raised when the theme is loaded or changed.</summary>
    public event Action? OnThemeChanged;

    /// <summary>
    /// Loads the stored theme and applies it to the page. Needs JS interop, so call it after the
    /// first render; later calls do nothing.
    /// </summary>
    public async Task InitializeAsync()
    {
        if (IsInitialized)
            return;
        module ??= await js.InvokeAsync<IJSObjectReference>("import", "./_content/TorbeMex.Components/js/theme.js");
        var stored = await module.InvokeAsync<Dictionary<string, string?>>("load");
        IsDarkMode = stored.GetValueOrDefault("dark") == "dark";
        PrimaryColor = Enum.TryParse<PrimaryColor>(stored.GetValueOrDefault("primary"), true, out var primary) ? primary : PrimaryColor;
        BaseColor = Enum.TryParse<BaseColor>(stored.GetValueOrDefault("base"), true, out var baseColor) ? baseColor : BaseColor;
        Radius = double.TryParse(stored.GetValueOrDefault("radius"), NumberStyles.Float, CultureInfo.InvariantCulture, out var radius) ? radius : Radius;
        IsInitialized = true;
        OnThemeChanged?.Invoke();
    }

    /// <summary>Switches dark mode on or off.</summary>
    public Task ToggleDarkModeAsync() => SetDarkModeAsync(!IsDarkMode);

    /// <summary>Sets dark mode.</summary>
    public Task SetDarkModeAsync(bool dark) => SetAsync("dark", dark ? "dark" : "light", () => IsDarkMode = dark);

    /// <summary>Sets the primary colour.</summary>
    public Task SetPrimaryColorAsync(PrimaryColor color) => SetAsync("primary", color.ToString().ToLowerInvariant(), () => PrimaryColor = color);

    /// <summary>Sets the base colour.</summary>
    public Task SetBaseColorAsync(BaseColor color) => SetAsync("base", color.ToString().ToLowerInvariant(), () => BaseColor = color);

    /// <summary>Sets the corner radius in rem.</summary>
    public Task SetRadiusAsync(double radius) => SetAsync("radius", radius.ToString(CultureInfo.InvariantCulture), () => Radius = radius);

    /// <summary>
    /// Loads the stored theme first, so it cannot overwrite the change afterwards.
    /// </summary>
    private async Task SetAsync(string name, string value, Action update)
    {
        await InitializeAsync();
        update();
        await module!.InvokeVoidAsync("set", name, value);
        OnThemeChanged?.Invoke();
    }
}
