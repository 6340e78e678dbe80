using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TorbeMex.Components;
using TorbeMex.Icons.Lucide.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using GalvoTra.Client.WindowsApp.Services;

namespace GalvoTra.Client.WindowsApp.Pages.Setup;

/// <summary>
/// Final wizard step. It shows the chosen paths, reads a daily backup time and hands the parsed
/// time to OnFinish. The actual provisioning happens in the parent.
/// </summary>
public class SetupStep4 : ComponentBase
{
    /// <summary>
    /// Paths is rendered here for the summary. Excludes is accepted but not read by this component.
    /// </summary>
    [Parameter] public List<string> Paths    { get; set; } = new();
    [Parameter] public List<string> Excludes { get; set; } = new();

    [Parameter] public EventCallback<TimeSpan> OnFinish { get; set; }
    [Parameter] public EventCallback           OnBack   { get; set; }
    [Inject]    private UpdateService                             UpdateService { get; set; } = default!;
    [Inject]    private Microsoft.Extensions.Localization.IStringLocalizer<Strings> Localizer { get; set; } = default!;

    /// <summary>
    /// This is the default time shown in the input, in HH:mm form. TimeSpan.TryParse reads "02:00"
    /// as two hours.
    /// </summary>
    private string _timeStr = "02:00";
    private bool   _saving;
    private string? _error;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "space-y-5");
        __builder.OpenElement(2, "p");
        __builder.AddAttribute(3, "class", "text-sm text-muted-foreground");
        __builder.AddContent(4, Localizer["SetupStep4_Description"]);
        __builder.CloseElement();
        __builder.AddMarkupContent(5, "\n\n    \n    ");
        __builder.OpenElement(6, "div");
        __builder.AddAttribute(7, "class", "rounded-lg border p-3 space-y-1");
        __builder.OpenElement(8, "p");
        __builder.AddAttribute(9, "class", "text-xs font-medium text-muted-foreground uppercase tracking-wide");
        __builder.AddContent(10, Localizer["SetupStep4_PathsSelected"]);
        __builder.CloseElement();
        // With no paths selected, the summary shows the system-root text instead of an empty list.
        if (!Paths.Any())
        {
            __builder.OpenElement(11, "p");
            __builder.AddAttribute(12, "class", "text-sm text-muted-foreground");
            __builder.AddContent(13, Localizer["SetupStep4_SystemRoot"]);
            __builder.CloseElement();
        }
        else
        {
            // Only the first five paths are listed. The rest are counted below, so with 8 paths
            // the line reads "+3" followed by the localized "more" text.
            foreach (var path in Paths.Take(5))
            {
                __builder.OpenElement(14, "p");
                __builder.AddAttribute(15, "class", "text-xs font-mono truncate");
                __builder.AddContent(16, path);
                __builder.CloseElement();
            }
            if (Paths.Count > 5)
            {
                __builder.OpenElement(17, "p");
                __builder.AddAttribute(18, "class", "text-xs text-muted-foreground");
                __builder.AddContent(19, "+");
                __builder.AddContent(20, Paths.Count - 5);
                __builder.AddContent(21, " ");
                __builder.AddContent(22, Localizer["SetupStep4_More"]);
                __builder.CloseElement();
            }
        }
        __builder.CloseElement();
        __builder.AddMarkupContent(23, "\n\n    \n    ");
        __builder.OpenElement(24, "div");
        __builder.AddAttribute(25, "class", "space-y-1.5");
        __builder.OpenElement(26, "label");
        __builder.AddAttribute(27, "class", "text-sm font-medium");
        __builder.AddContent(28, Localizer["SetupStep4_BackupTime"]);
        __builder.CloseElement();
        __builder.AddMarkupContent(29, "\n        ");
        __builder.OpenComponent<BbInput>(30);
        __builder.AddComponentParameter(31, "Type", InputType.Time);
        __builder.AddComponentParameter(32, "Class", "w-36");
        __builder.AddComponentParameter(33, "Value", _timeStr);
        // Two-way binding is written out by hand. Every input change overwrites _timeStr, and
        // parsing is deferred until Finish.
        __builder.AddComponentParameter(34, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _timeStr = value));
        __builder.AddComponentParameter(35, "ValueExpression", (System.Linq.Expressions.Expression<Func<string>>)(() => _timeStr));
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.AddMarkupContent(36, "\n\n    \n    ");
        __builder.OpenComponent<BbAlert>(37);
        __builder.AddAttribute(38, "ChildContent", (RenderFragment)(__builder2 =>
        {
            __builder2.OpenComponent<LucideIcon>(39);
            __builder2.AddComponentParameter(40, "Name", "info");
            __builder2.AddComponentParameter(41, "Size", 16);
            __builder2.AddComponentParameter(42, "Class", "mr-2 shrink-0");
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(43, "\n        ");
            __builder2.OpenElement(44, "span");
            __builder2.AddAttribute(45, "class", "text-sm");
            __builder2.AddContent(46, Localizer["SetupStep4_FirstBackupNotice"]);
            __builder2.CloseElement();
        }));
        __builder.CloseComponent();
        __builder.AddMarkupContent(47, "\n\n    \n    ");
        __builder.OpenElement(48, "div");
        __builder.AddAttribute(49, "class", "flex gap-2 pt-2");
        __builder.OpenComponent<BbButton>(50);
        __builder.AddComponentParameter(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Finish));
        // Both buttons are disabled while _saving is set. This keeps a second Finish or a Back
        // from firing during an in-flight OnFinish.
        __builder.AddComponentParameter(52, "Disabled", _saving);
        __builder.AddAttribute(53, "ChildContent", (RenderFragment)(__builder2 =>
        {
            if (_saving)
            {
                __builder2.OpenComponent<LucideIcon>(54);
                __builder2.AddComponentParameter(55, "Name", "loader");
                __builder2.AddComponentParameter(56, "Size", 14);
                __builder2.AddComponentParameter(57, "Class", "mr-2 animate-spin");
                __builder2.CloseComponent();
            }
            __builder2.AddContent(58, Localizer["SetupStep4_FinishSetup"]);
            __builder2.AddMarkupContent(59, "\n            ");
            __builder2.OpenComponent<LucideIcon>(60);
            __builder2.AddComponentParameter(61, "Name", "check");
            __builder2.AddComponentParameter(62, "Size", 14);
            __builder2.AddComponentParameter(63, "Class", "ml-2");
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
        __builder.AddMarkupContent(64, "\n        ");
        __builder.OpenComponent<BbButton>(65);
        __builder.AddComponentParameter(66, "Variant", ButtonVariant.Ghost);
        __builder.AddComponentParameter(67, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Back));
        __builder.AddComponentParameter(68, "Disabled", _saving);
        __builder.AddAttribute(69, "ChildContent", (RenderFragment)(__builder2 =>
        {
            __builder2.AddContent(70, Localizer["SetupStep4_Back"]);
        }));
        __builder.CloseComponent();
        __builder.CloseElement();
        if (_error != null)
        {
            __builder.OpenComponent<BbAlert>(71);
            __builder.AddComponentParameter(72, "Variant", AlertVariant.Destructive);
            __builder.AddAttribute(73, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.AddContent(74, _error);
            }));
            __builder.CloseComponent();
        }
        __builder.CloseElement();
    }

    /// <summary>
    /// Validates the time, then refuses to continue while an update is pending. Only after both
    /// checks pass does it invoke the parent.
    /// </summary>
    private async Task Finish()
    {
        // TryParse accepts more than HH:mm. For example "1.02:00" parses as one day and two hours,
        // so any value that parses is passed on unchanged.
        if (!TimeSpan.TryParse(_timeStr, out var scheduleTime))
        {
            _error = Localizer["SetupStep4_InvalidTime"];
            return;
        }
        // This is checked after the time parse, so an invalid time is reported first even when an
        // update is pending.
        if (UpdateService.HasPendingUpdate)
        {
            // The pending version is passed as a format argument to the localized message.
            _error = Localizer["Updates_RequiredBeforeSetup", UpdateService.PendingUpdateVersion];
            return;
        }
        _saving = true;
        // Clearing the error only here means a failed validation message stays visible until the
        // next attempt gets past both checks.
        _error  = null;
        try
        {
            await OnFinish.InvokeAsync(scheduleTime);
        }
        catch (Exception ex)
        {
            // Only exceptions that reach this component through OnFinish are shown here. The
            // parent catches its own provisioning failures and reports them itself.
            _error = ex.Message;
        }
        finally
        {
            // _saving is reset even on failure, so the buttons become usable again.
            _saving = false;
        }
    }

    /// <summary>
    /// The returned task is discarded, so the Back handler is not awaited.
    /// </summary>
    private void Back() => OnBack.InvokeAsync();
}
