using TorbeMex.Icons.Lucide.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace TorbeMex.Components;

/// <summary>
/// Pre-built dark mode toggle button with sun/moon icon.
/// Uses <see cref="ThemeService"/> to control dark mode.
/// </summary>
public class BbDarkModeToggle : ComponentBase, IDisposable
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        builder.OpenComponent<BbButton>(0);
        builder.AddComponentParameter(1, "Variant", Variant);
        builder.AddComponentParameter(2, "Size", Size);
        builder.AddComponentParameter(3, "Class", Class);
        builder.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
        // The aria-label names the opposite mode, because it describes what the click does, while
        // the visible label names the current mode.
        builder.AddComponentParameter(5, "aria-label", AriaLabel);
        builder.AddMultipleAttributes(6, AdditionalAttributes);
        builder.AddComponentParameter(7, "ChildContent", (RenderFragment)RenderButtonContent);
        builder.CloseComponent();
    }

    /// <summary>
    /// Icon and label are independent: with both flags false the button renders empty. The icon
    /// shown is the current mode, not the one a click switches to.
    /// </summary>
    private void RenderButtonContent(RenderTreeBuilder builder)
    {
        if (ShowIcon)
        {
            if (ThemeService.IsDarkMode)
            {
                if (DarkIcon != null)
                {
                    builder.AddContent(0, DarkIcon);
                }
                else
                {
                    // Sequence numbers 0 to 3 are distinct per branch so the diff treats the
                    // custom and default icons in each mode as different frames.
                    RenderDefaultIcon(builder, 1, "moon");
                }
            }
            else
            {
                if (LightIcon != null)
                {
                    builder.AddContent(2, LightIcon);
                }
                else
                {
                    RenderDefaultIcon(builder, 3, "sun");
                }
            }
        }

        if (ShowLabel)
        {
            builder.OpenElement(4, "span");
            builder.AddContent(5, CurrentLabel);
            builder.CloseElement();
        }
    }

    /// <summary>
    /// The region scopes the inner sequence numbers 0 to 2, so the same helper can be called from
    /// several positions without sequence clashes.
    /// </summary>
    private static void RenderDefaultIcon(RenderTreeBuilder builder, int sequence, string name)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<LucideIcon>(0);
        builder.AddComponentParameter(1, "Name", name);
        builder.AddComponentParameter(2, "Class", "h-[1.2rem] w-[1.2rem]");
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Injected localizer service for UI strings.
    /// </summary>
    [Inject] private IBbLocalizer Localizer { get; set; } = default!;

    [Inject] private ThemeService ThemeService { get; set; } = default!;

    /// <summary>
    /// Gets or sets whether to show the sun/moon icon. Default: true.
    /// </summary>
    [Parameter]
    public bool ShowIcon { get; set; } = true;

    /// <summary>
    /// Gets or sets custom icon to display in light mode.
    /// </summary>
    [Parameter]
    public RenderFragment? LightIcon { get; set; }

    /// <summary>
    /// Gets or sets custom icon to display in dark mode.
    /// </summary>
    [Parameter]
    public RenderFragment? DarkIcon { get; set; }

    /// <summary>
    /// Gets or sets whether to show the label text. Default: false.
    /// </summary>
    [Parameter]
    public bool ShowLabel { get; set; }

    /// <summary>
    /// Gets or sets the visible text shown when in light mode.
    /// Defaults to the localized "Light". Useful for translated labels.
    /// </summary>
    [Parameter]
    public string? LightLabel { get; set; }

    /// <summary>
    /// Gets or sets the visible text shown when in dark mode.
    /// Defaults to the localized "Dark". Useful for translated labels.
    /// </summary>
    [Parameter]
    public string? DarkLabel { get; set; }

    /// <summary>
    /// Gets or sets button variant. Default: Outline.
    /// </summary>
    [Parameter]
    public ButtonVariant Variant { get; set; } = ButtonVariant.Outline;

    /// <summary>
    /// Gets or sets button size. Default: Icon (square button).
    /// </summary>
    [Parameter]
    public ButtonSize Size { get; set; } = ButtonSize.Icon;

    /// <summary>
    /// Gets or sets additional CSS classes.
    /// </summary>
    [Parameter]
    public string? Class { get; set; }

    /// <summary>
    /// Gets or sets additional HTML attributes.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// Returns the label of the currently active mode. When not overridden,
    /// falls back to localized "Light" / "Dark" via <see cref="IBbLocalizer"/>.
    /// </summary>
    private string CurrentLabel => ThemeService.IsDarkMode
        ? (DarkLabel ?? Localizer["Theme.Dark"])
        : (LightLabel ?? Localizer["Theme.Light"]);

    /// <summary>
    /// aria-label describing what the click will do (the opposite mode).
    /// </summary>
    private string AriaLabel => ThemeService.IsDarkMode
        ? Localizer["Theme.SwitchToLight"]
        : Localizer["Theme.SwitchToDark"];

    protected override void OnInitialized()
    {
        ThemeService.OnThemeChanged += HandleThemeChanged;
    }

    /// <summary>
    /// The service is only initialized after the first render, when JS interop is available;
    /// StateHasChanged then redraws with the loaded mode, since the initial render used the
    /// uninitialized state.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender && !ThemeService.IsInitialized)
        {
            await ThemeService.InitializeAsync();
            StateHasChanged();
        }
    }

    private async Task OnClick()
    {
        await ThemeService.ToggleDarkModeAsync();
    }

    private void HandleThemeChanged()
    {
        // The theme can change from another component or from a non-renderer thread, so the
        // re-render is marshalled through InvokeAsync onto the component's dispatcher.
        InvokeAsync(StateHasChanged);
    }

    public void Dispose()
    {
        // The service outlives this component, so the handler must be removed here or the service
        // keeps the disposed component alive and keeps calling it.
        ThemeService.OnThemeChanged -= HandleThemeChanged;
        GC.SuppressFinalize(this);
    }
}
