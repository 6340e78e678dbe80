/*
 * Renders the settings page by building the render tree by hand, with cards for dark mode,
 * language, app updates, a fixed server endpoint and machine details. Private fields hold the page
 * state. Event handlers change those fields and then re-render, and each conditional block in
 * BuildRenderTree reads them back. Update state comes from UpdateService when the page starts and
 * again each time its PendingUpdateChanged event fires; Dispose unsubscribes from that event. The
 * theme is read through JS interop only after the first render, so the switch can show "off" for
 * one frame before the stored value arrives.
 */
using TorbeMex.Components;
using TorbeMex.Icons.Lucide.Components;
using TorbeMex.Primitives;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using GalvoTra.Client.WindowsApp.Services;

namespace GalvoTra.Client.WindowsApp.Pages;

/// <summary>
/// The page is served at /settings. It implements IDisposable so that it can detach from the update
/// service event when it is removed.
/// </summary>
[Route("/settings")]
public class Settings : ComponentBase, IDisposable
{
    /// <summary>
    /// The framework sets these injected services before OnInitialized runs; the null! initializers
    /// only silence nullability warnings.
    /// </summary>
    [Inject] private UpdateService UpdateService { get; set; } = null!;
    [Inject] private IStringLocalizer<Strings> Localizer { get; set; } = null!;
    [Inject] private CultureService Culture { get; set; } = null!;
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private IJSRuntime JS { get; set; } = null!;

    /// <summary>
    /// Starts false and is replaced after the first render by the value stored in the browser under
    /// "theme".
    /// </summary>
    private bool _isDark;
    /// <summary>
    /// OnInitialized overwrites this with the culture service's current value. The select shows it
    /// only if it equals one of the option values below.
    /// </summary>
    private string? _selectedCulture = "en";
    /// <summary>
    /// Option values are the culture names passed to CultureService.SetCulture. The labels are
    /// fixed native-language names and are not localized.
    /// </summary>
    private readonly List<SelectOption<string>> _cultureOptions = new()
    {
        new SelectOption<string>("en", "English"),
        new SelectOption<string>("it", "Italiano"),
    };

    // Update state
    private bool _updateBusy;
    /// <summary>
    /// A download percentage reported by the update check. The progress bar is drawn only when the
    /// value is strictly between 0 and 100, so both 0 and 100 hide it.
    /// </summary>
    private int _updateProgress;
    /// <summary>
    /// When this is non-null the page treats an update as pending: it shows the amber banner and
    /// the Install and Remind buttons instead of the Check button.
    /// </summary>
    private string? _updateVersion;
    /// <summary>
    /// The status line shown under the version. It is set from localized strings by each update
    /// handler.
    /// </summary>
    private string _updateStatusText = "";

    /// <summary>
    /// Wraps a plain string in a RenderFragment. Callers pass LocalizedString values, which convert
    /// to string implicitly. Sequence 0 is local to the fragment's own builder, so it does not
    /// clash with the page's numbers.
    /// </summary>
    private static RenderFragment Text(string text) => b => b.AddContent(0, text);

    /// <summary>
    /// Sequence numbers are fixed literals that rise in source order and may have gaps. The diff
    /// uses them to match nodes between renders, so each call site keeps its own number even inside
    /// if/else branches. Child-content lambdas run against their own builders, which is why
    /// numbering continues across them without conflict.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        // PageTitle sets the document title from its child content.
        builder.AddAttribute(1, "ChildContent", Text(Localizer["PageTitle_Settings"]));
        builder.CloseComponent();

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "max-w-lg space-y-6");

        builder.OpenElement(6, "div");
        builder.OpenElement(7, "h1");
        builder.AddAttribute(8, "class", "text-2xl font-bold tracking-tight");
        builder.AddContent(9, Localizer["Settings_Title"].Value);
        builder.CloseElement();
        builder.OpenElement(11, "p");
        builder.AddAttribute(12, "class", "text-sm text-muted-foreground");
        builder.AddContent(13, Localizer["Settings_Subtitle"].Value);
        builder.CloseElement();
        builder.CloseElement();

        // Appearance
        builder.OpenComponent<BbCard>(15);
        // Each card's body is a RenderFragment lambda. It runs when the card renders its child
        // content, so it reads the current field values at that moment.
        builder.AddAttribute(16, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<BbCardHeader>(17);
            card.AddAttribute(18, "ChildContent", (RenderFragment)(header =>
            {
                header.OpenComponent<BbCardTitle>(19);
                header.AddAttribute(20, "ChildContent", Text(Localizer["Settings_Appearance"]));
                header.CloseComponent();
            }));
            card.CloseComponent();

            card.OpenComponent<BbCardContent>(23);
            card.AddComponentParameter(24, "Class", "space-y-3");
            card.AddAttribute(25, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(26, "div");
                content.AddAttribute(27, "class", "flex items-center justify-between");
                content.OpenElement(28, "div");
                content.OpenElement(29, "p");
                content.AddAttribute(30, "class", "text-sm font-medium");
                content.AddContent(31, Localizer["Settings_DarkMode"].Value);
                content.CloseElement();
                content.OpenElement(33, "p");
                content.AddAttribute(34, "class", "text-xs text-muted-foreground");
                content.AddContent(35, Localizer["Settings_DarkModeHint"].Value);
                content.CloseElement();
                content.CloseElement();
                content.OpenComponent<BbSwitch>(37);
                // A controlled switch: it shows _isDark and reports changes to OnDarkModeChanged.
                // Because the callback is created with this as receiver, the page re-renders after
                // the handler's task completes.
                content.AddComponentParameter(38, "Checked", _isDark);
                content.AddComponentParameter(39, "CheckedChanged", EventCallback.Factory.Create<bool>(this, OnDarkModeChanged));
                content.CloseComponent();
                content.CloseElement();
            }));
            card.CloseComponent();
        }));
        builder.CloseComponent();

        // Language
        builder.OpenComponent<BbCard>(41);
        builder.AddAttribute(42, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<BbCardHeader>(43);
            card.AddAttribute(44, "ChildContent", (RenderFragment)(header =>
            {
                header.OpenComponent<BbCardTitle>(45);
                header.AddAttribute(46, "ChildContent", Text(Localizer["Settings_Language"]));
                header.CloseComponent();
            }));
            card.CloseComponent();

            card.OpenComponent<BbCardContent>(49);
            card.AddComponentParameter(50, "Class", "space-y-3");
            card.AddAttribute(51, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(52, "div");
                content.AddAttribute(53, "class", "flex items-center justify-between");
                content.OpenElement(54, "div");
                content.OpenElement(55, "p");
                content.AddAttribute(56, "class", "text-sm font-medium");
                content.AddContent(57, Localizer["Settings_Language"].Value);
                content.CloseElement();
                content.OpenElement(59, "p");
                content.AddAttribute(60, "class", "text-xs text-muted-foreground");
                content.AddContent(61, Localizer["Settings_LanguageHint"].Value);
                content.CloseElement();
                content.CloseElement();
                content.OpenComponent<BbFormFieldSelect<string>>(63);
                // The selected value is not written back on change. OnCultureChanged reloads the
                // page instead, and the reload re-reads the culture.
                content.AddComponentParameter(64, "Value", _selectedCulture);
                content.AddComponentParameter(65, "ValueChanged", EventCallback.Factory.Create<string>(this, OnCultureChanged));
                content.AddComponentParameter(66, "Options", _cultureOptions);
                content.AddComponentParameter(67, "Class", "w-40");
                content.CloseComponent();
                content.CloseElement();
            }));
            card.CloseComponent();
        }));
        builder.CloseComponent();

        // Updates
        builder.OpenComponent<BbCard>(69);
        builder.AddAttribute(70, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<BbCardHeader>(71);
            card.AddAttribute(72, "ChildContent", (RenderFragment)(header =>
            {
                header.OpenComponent<BbCardTitle>(73);
                header.AddAttribute(74, "ChildContent", Text(Localizer["Settings_Updates"]));
                header.CloseComponent();
            }));
            card.CloseComponent();

            card.OpenComponent<BbCardContent>(77);
            card.AddComponentParameter(78, "Class", "space-y-3");
            card.AddAttribute(79, "ChildContent", (RenderFragment)(content =>
            {
                // The banner appears only while a version is pending, whether it came from the
                // service event or from a manual check.
                if (_updateVersion != null)
                {
                    content.OpenElement(80, "div");
                    content.AddAttribute(81, "class", "rounded-lg border border-amber-200 bg-amber-50 p-4 dark:border-amber-900 dark:bg-amber-950");
                    content.OpenElement(82, "div");
                    content.AddAttribute(83, "class", "flex items-start gap-3");
                    content.OpenElement(84, "span");
                    content.AddAttribute(85, "class", "text-amber-600 dark:text-amber-400 mt-0.5");
                    content.OpenComponent<LucideIcon>(86);
                    content.AddComponentParameter(87, "Name", "alert-triangle");
                    content.AddComponentParameter(88, "Size", 18);
                    content.CloseComponent();
                    content.CloseElement();
                    content.OpenElement(90, "div");
                    content.AddAttribute(91, "class", "flex-1");
                    content.OpenElement(92, "p");
                    content.AddAttribute(93, "class", "text-sm font-medium text-amber-900 dark:text-amber-100");
                    // The localized title is a format string that takes the pending version as its
                    // argument.
                    content.AddContent(94, Localizer["Updates_UpdateAvailableTitle", _updateVersion].Value);
                    content.CloseElement();
                    content.OpenElement(96, "p");
                    content.AddAttribute(97, "class", "text-xs text-amber-700 dark:text-amber-300 mt-1");
                    content.AddContent(98, Localizer["Updates_UpdateAvailableDetails"].Value);
                    content.CloseElement();
                    content.CloseElement();
                    content.CloseElement();
                    content.CloseElement();
                }

                content.OpenElement(99, "div");
                content.AddAttribute(100, "class", "text-sm text-muted-foreground space-y-1");
                content.OpenElement(101, "p");
                // Falls back to a dash when the service reports no current version.
                content.AddContent(102, Localizer["Updates_Version", UpdateService.CurrentVersion ?? "—"].Value);
                content.CloseElement();
                content.OpenElement(104, "p");
                content.AddContent(105, _updateStatusText);
                content.CloseElement();
                // For example, a progress of 45 draws the bar at 45% width and the "downloading
                // 45" text. Both 0 and 100 skip the whole block.
                if (_updateProgress > 0 && _updateProgress < 100)
                {
                    content.OpenElement(106, "div");
                    content.AddAttribute(107, "class", "w-full bg-muted rounded-full h-2");
                    content.OpenElement(108, "div");
                    content.AddAttribute(109, "class", "bg-primary h-2 rounded-full transition-all");
                    content.AddAttribute(110, "style", "width: " + _updateProgress + "%");
                    content.CloseElement();
                    content.CloseElement();
                    content.OpenElement(112, "p");
                    content.AddAttribute(113, "class", "text-xs");
                    content.AddContent(114, Localizer["Updates_Downloading", _updateProgress].Value);
                    content.CloseElement();
                }
                content.CloseElement();

                content.OpenElement(116, "div");
                content.AddAttribute(117, "class", "flex items-center gap-2 flex-wrap");
                // Exactly one set of buttons is rendered: Install and Remind when a version is
                // pending, otherwise Check.
                if (_updateVersion != null)
                {
                    content.OpenComponent<BbButton>(118);
                    content.AddComponentParameter(119, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, InstallAndRestartAsync));
                    // All three buttons are disabled while _updateBusy is true, so a second check
                    // or install cannot start while one is running.
                    content.AddComponentParameter(120, "Disabled", _updateBusy);
                    content.AddAttribute(121, "ChildContent", Text(Localizer["Updates_InstallNow"]));
                    content.CloseComponent();

                    content.OpenComponent<BbButton>(124);
                    content.AddComponentParameter(125, "Variant", ButtonVariant.Outline);
                    content.AddComponentParameter(126, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SnoozeUpdateAsync));
                    content.AddComponentParameter(127, "Disabled", _updateBusy);
                    content.AddAttribute(128, "ChildContent", Text(Localizer["Updates_RemindLater"]));
                    content.CloseComponent();
                }
                else
                {
                    content.OpenComponent<BbButton>(130);
                    content.AddComponentParameter(131, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CheckForUpdatesAsync));
                    content.AddComponentParameter(132, "Disabled", _updateBusy);
                    content.AddAttribute(133, "ChildContent", Text(Localizer["Updates_CheckForUpdates"]));
                    content.CloseComponent();
                }
                content.CloseElement();
            }));
            card.CloseComponent();
        }));
        builder.CloseComponent();

        // Manager API
        builder.OpenComponent<BbCard>(136);
        builder.AddAttribute(137, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<BbCardHeader>(138);
            card.AddAttribute(139, "ChildContent", (RenderFragment)(header =>
            {
                header.OpenComponent<BbCardTitle>(140);
                // The texts in this card and the About card are literal strings and are not looked
                // up through the localizer.
                header.AddAttribute(141, "ChildContent", Text("Manager API"));
                header.CloseComponent();
                header.OpenComponent<BbCardDescription>(144);
                header.AddAttribute(145, "ChildContent", Text("Server endpoint used for repository management"));
                header.CloseComponent();
            }));
            card.CloseComponent();

            card.OpenComponent<BbCardContent>(148);
            card.AddAttribute(149, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(150, "p");
                content.AddAttribute(151, "class", "text-sm font-mono text-muted-foreground");
                // The endpoint is only displayed as fixed text; this page sends no request to it.
                content.AddContent(152, "https://api.backup-service.example");
                content.CloseElement();
            }));
            card.CloseComponent();
        }));
        builder.CloseComponent();

        // About
        builder.OpenComponent<BbCard>(154);
        builder.AddAttribute(155, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<BbCardHeader>(156);
            card.AddAttribute(157, "ChildContent", (RenderFragment)(header =>
            {
                header.OpenComponent<BbCardTitle>(158);
                header.AddAttribute(159, "ChildContent", Text("About"));
                header.CloseComponent();
            }));
            card.CloseComponent();

            card.OpenComponent<BbCardContent>(162);
            card.AddComponentParameter(163, "Class", "text-sm text-muted-foreground space-y-1");
            card.AddAttribute(164, "ChildContent", (RenderFragment)(content =>
            {
                // AddMarkupContent inserts the string as raw HTML. Here it is a constant literal.
                content.AddMarkupContent(165, "<p>GalvoTra Windows Client</p>");
                content.OpenElement(166, "p");
                content.AddContent(167, "Machine: ");
                // Environment.MachineName is the local computer name, read on each render.
                content.AddContent(168, Environment.MachineName);
                content.CloseElement();
            }));
            card.CloseComponent();
        }));
        builder.CloseComponent();

        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        // Seeds the select with the culture the service currently reports.
        _selectedCulture = Culture.CurrentCulture;
        // The subscription is paired with the unsubscribe in Dispose. Without that, the service
        // would keep a reference to the page and call it after the page is gone.
        UpdateService.PendingUpdateChanged += OnPendingUpdateChanged;
        // Runs synchronously so that the first render already has a status line and a pending
        // version, if there is one.
        RefreshUpdateStatus();
    }

    public void Dispose()
    {
        UpdateService.PendingUpdateChanged -= OnPendingUpdateChanged;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // Calls a page-level script helper that reads browser storage. A missing key returns
            // null, which counts as light mode.
            var theme = await JS.InvokeAsync<string?>("galvotra.localStorageGet", "theme");
            _isDark = theme == "dark";
            // State changed in OnAfterRenderAsync does not trigger a render on its own, so one is
            // requested here. The firstRender guard keeps this from looping.
            StateHasChanged();
        }
    }

    private void OnPendingUpdateChanged(object? sender, EventArgs e)
    {
        // The service may raise the event from any thread, so the refresh and re-render are
        // marshalled onto the component's dispatcher. The returned task is discarded, so the event
        // raiser does not wait for it.
        _ = InvokeAsync(() => { RefreshUpdateStatus(); StateHasChanged(); });
    }

    private void RefreshUpdateStatus()
    {
        // The disabled check comes first: when updates are disabled, a pending version is ignored
        // and no banner is shown.
        if (!UpdateService.IsUpdateEnabled)
        {
            _updateStatusText = Localizer["Updates_Disabled"];
            _updateVersion = null;
            return;
        }

        var pending = UpdateService.PendingUpdateVersion;
        if (pending != null)
        {
            // Assigning a LocalizedString to the string field uses its implicit conversion to the
            // formatted text.
            _updateStatusText = Localizer["Updates_UpdateAvailable", pending];
            _updateVersion = pending;
        }
        else
        {
            _updateStatusText = Localizer["Updates_UpToDate"];
            _updateVersion = null;
        }
    }

    private async Task CheckForUpdatesAsync()
    {
        // Clears any pending version and shows "Checking" with the buttons disabled.
        // StateHasChanged makes that visible before the await yields.
        _updateBusy = true;
        _updateProgress = 0;
        _updateVersion = null;
        _updateStatusText = Localizer["Updates_Checking"];
        StateHasChanged();

        // The progress callback only stores the percentage. The re-render goes through InvokeAsync
        // because the callback is not guaranteed to run on the renderer's context.
        var progress = new Progress<int>(p =>
        {
            _updateProgress = p;
            _ = InvokeAsync(StateHasChanged);
        });

        // The result reports disabled, cancelled, error or update-found states, plus the found
        // version.
        var result = await UpdateService.CheckForUpdateAsync(progress);

        // The busy flag and progress are reset before the outcome is read, so the buttons come
        // back and the bar hides on every path.
        _updateBusy = false;
        _updateProgress = 0;

        // Outcomes are tested in order: disabled, then cancelled, then error, then update found,
        // then up to date. For example, a result that is both cancelled and carries an error
        // message shows the Cancelled text.
        if (result.IsDisabled)
            _updateStatusText = Localizer["Updates_Disabled"];
        else if (result.IsCancelled)
            _updateStatusText = Localizer["Updates_Cancelled"];
        else if (result.ErrorMessage != null)
            _updateStatusText = Localizer["Updates_Error", result.ErrorMessage];
        else if (result.HasUpdate)
        {
            // When HasUpdate is true the version is taken to be non-null. Setting it here switches
            // the page to the banner and the Install/Remind buttons.
            _updateVersion = result.Version;
            _updateStatusText = Localizer["Updates_UpdateAvailable", result.Version!];
        }
        else
        {
            _updateStatusText = Localizer["Updates_UpToDate"];
        }

        StateHasChanged();
    }

    private async Task InstallAndRestartAsync()
    {
        // Without a pending version there is nothing to install, so the click does nothing.
        if (_updateVersion == null) return;

        var msg = Localizer["Updates_ConfirmMessage", _updateVersion].Value;
        // Uses the browser's confirm dialog through JS interop. Declining returns before any state
        // changes.
        var confirmed = await JS.InvokeAsync<bool>("confirm", msg);
        if (!confirmed) return;

        _updateStatusText = Localizer["Updates_Installing"];
        _updateBusy = true;
        // Renders "Installing" with disabled buttons before calling the service, so the UI
        // reflects the step while ApplyUpdateAndRestart runs.
        StateHasChanged();
        UpdateService.ApplyUpdateAndRestart();
    }

    private async Task SnoozeUpdateAsync()
    {
        // Only the status text changes. _updateVersion stays set, so the banner and the
        // Install/Remind buttons remain visible.
        UpdateService.Snooze();
        _updateStatusText = Localizer["Updates_Snoozed"];
        await InvokeAsync(StateHasChanged);
    }

    private async Task OnDarkModeChanged(bool value)
    {
        _isDark = value;
        // Applies the theme to the page first, then stores "dark" or "light" under the key that
        // OnAfterRenderAsync reads on the next visit.
        await JS.InvokeVoidAsync("galvotra.setDarkMode", _isDark);
        await JS.InvokeVoidAsync("galvotra.localStorageSet", "theme", _isDark ? "dark" : "light");
    }

    private void OnCultureChanged(string culture)
    {
        // Picking the culture that is already active does nothing, which avoids a needless reload.
        if (culture == Culture.CurrentCulture) return;
        Culture.SetCulture(culture);
        // A forced full reload of the current URI re-creates every component under the new
        // culture, and that also refreshes _selectedCulture through OnInitialized.
        Nav.NavigateTo(Nav.Uri, forceLoad: true);
    }
}
