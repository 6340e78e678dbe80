/*
 * Renders the last setup step: a summary of the chosen paths, a time-of-day input, an info notice
 * and Finish/Back buttons, and turns the typed time into a TimeSpan that it hands to the parent.
 * Finish checks the text, refuses while UpdateService reports a pending update, and then awaits
 * the parent's OnFinish callback with _saving set, which disables both buttons and shows a
 * spinner. Any exception from that callback is caught and shown in a destructive alert below the
 * buttons. Back forwards to OnBack.
 */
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

public class SetupStep4 : ComponentBase
{
    /// <summary>
    /// Directories chosen in an earlier step; an empty list is summarised as the localized
    /// system-root line instead of a list of paths.
    /// </summary>
    [Parameter] public List<string> Paths    { get; set; } = new();
    [Parameter] public List<string> Excludes { get; set; } = new();

    [Parameter] public EventCallback<TimeSpan> OnFinish { get; set; }
    [Parameter] public EventCallback           OnBack   { get; set; }
    [Inject]    private UpdateService                             UpdateService { get; set; } = default!;
    [Inject]    private Microsoft.Extensions.Localization.IStringLocalizer<Strings> Localizer { get; set; } = default!;

    /// <summary>
    /// Bound two-way to the time input; it starts at 02:00, which Finish parses to a two-hour
    /// TimeSpan unless the user changes it.
    /// </summary>
    private string _timeStr = "02:00";
    /// <summary>
    /// True only while OnFinish is being awaited; it disables both buttons and adds the spinning
    /// loader icon to Finish.
    /// </summary>
    private bool   _saving;
    /// <summary>
    /// Set by Finish for an unparsable time, a pending update or a callback exception, and cleared
    /// when a new save begins; any non-null value shows the alert.
    /// </summary>
    private string? _error;

    /// <summary>
    /// Sequence numbers are fixed per source position, so loop bodies reuse the same numbers on
    /// every iteration. Keep them constant when editing so the renderer's diff matches elements
    /// correctly.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "space-y-5");
        builder.OpenElement(2, "p");
        builder.AddAttribute(3, "class", "text-sm text-muted-foreground");
        builder.AddContent(4, Localizer["SetupStep4_Description"]);
        builder.CloseElement();
        builder.AddMarkupContent(5, "\n\n    \n    ");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "rounded-lg border p-3 space-y-1");
        builder.OpenElement(8, "p");
        builder.AddAttribute(9, "class", "text-xs font-medium text-muted-foreground uppercase tracking-wide");
        builder.AddContent(10, Localizer["SetupStep4_PathsSelected"]);
        builder.CloseElement();
        // When no paths are selected, the summary shows the localized system-root line in place of
        // any list.
        if (!Paths.Any())
        {
            builder.OpenElement(11, "p");
            builder.AddAttribute(12, "class", "text-sm text-muted-foreground");
            builder.AddContent(13, Localizer["SetupStep4_SystemRoot"]);
            builder.CloseElement();
        }
        else
        {
            // At most five paths are listed. With seven paths, five are shown and the block below
            // adds "+2" followed by the localized "more" text.
            foreach (var path in Paths.Take(5))
            {
                builder.OpenElement(14, "p");
                builder.AddAttribute(15, "class", "text-xs font-mono truncate");
                builder.AddContent(16, path);
                builder.CloseElement();
            }
            if (Paths.Count > 5)
            {
                builder.OpenElement(17, "p");
                builder.AddAttribute(18, "class", "text-xs text-muted-foreground");
                builder.AddContent(19, "+");
                builder.AddContent(20, Paths.Count - 5);
                builder.AddContent(21, " ");
                builder.AddContent(22, Localizer["SetupStep4_More"]);
                builder.CloseElement();
            }
        }
        builder.CloseElement();
        builder.AddMarkupContent(23, "\n\n    \n    ");
        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "space-y-1.5");
        builder.OpenElement(26, "label");
        builder.AddAttribute(27, "class", "text-sm font-medium");
        builder.AddContent(28, Localizer["SetupStep4_BackupTime"]);
        builder.CloseElement();
        builder.AddMarkupContent(29, "\n        ");
        builder.OpenComponent<BbInput>(30);
        builder.AddComponentParameter(31, "Type", InputType.Time);
        builder.AddComponentParameter(32, "Class", "w-36");
        builder.AddComponentParameter(33, "Value", _timeStr);
        // ValueChanged writes the typed string back to _timeStr, and ValueExpression points at the
        // same field. This completes the two-way binding without any validation; parsing waits
        // until Finish.
        builder.AddComponentParameter(34, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _timeStr = value));
        builder.AddComponentParameter(35, "ValueExpression", (System.Linq.Expressions.Expression<Func<string>>)(() => _timeStr));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(36, "\n\n    \n    ");
        builder.OpenComponent<BbAlert>(37);
        builder.AddAttribute(38, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<LucideIcon>(39);
            content.AddComponentParameter(40, "Name", "info");
            content.AddComponentParameter(41, "Size", 16);
            content.AddComponentParameter(42, "Class", "mr-2 shrink-0");
            content.CloseComponent();
            content.AddMarkupContent(43, "\n        ");
            content.OpenElement(44, "span");
            content.AddAttribute(45, "class", "text-sm");
            content.AddContent(46, Localizer["SetupStep4_FirstBackupNotice"]);
            content.CloseElement();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(47, "\n\n    \n    ");
        builder.OpenElement(48, "div");
        builder.AddAttribute(49, "class", "flex gap-2 pt-2");
        builder.OpenComponent<BbButton>(50);
        // Finish is wrapped in an EventCallback bound to this component. The component therefore
        // re-renders after Finish's synchronous part and again when its task completes, which
        // shows the spinner and then clears it.
        builder.AddComponentParameter(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Finish));
        builder.AddComponentParameter(52, "Disabled", _saving);
        builder.AddAttribute(53, "ChildContent", (RenderFragment)(content =>
        {
            if (_saving)
            {
                content.OpenComponent<LucideIcon>(54);
                content.AddComponentParameter(55, "Name", "loader");
                content.AddComponentParameter(56, "Size", 14);
                content.AddComponentParameter(57, "Class", "mr-2 animate-spin");
                content.CloseComponent();
            }
            content.AddContent(58, Localizer["SetupStep4_FinishSetup"]);
            content.AddMarkupContent(59, "\n            ");
            content.OpenComponent<LucideIcon>(60);
            content.AddComponentParameter(61, "Name", "check");
            content.AddComponentParameter(62, "Size", 14);
            content.AddComponentParameter(63, "Class", "ml-2");
            content.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(64, "\n        ");
        builder.OpenComponent<BbButton>(65);
        builder.AddComponentParameter(66, "Variant", ButtonVariant.Ghost);
        builder.AddComponentParameter(67, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Back));
        builder.AddComponentParameter(68, "Disabled", _saving);
        builder.AddAttribute(69, "ChildContent", (RenderFragment)(content =>
        {
            content.AddContent(70, Localizer["SetupStep4_Back"]);
        }));
        builder.CloseComponent();
        builder.CloseElement();
        // Errors set by Finish appear here, below the buttons, on the re-render that follows
        // Finish returning.
        if (_error != null)
        {
            builder.OpenComponent<BbAlert>(71);
            builder.AddComponentParameter(72, "Variant", AlertVariant.Destructive);
            builder.AddAttribute(73, "ChildContent", (RenderFragment)(content =>
            {
                content.AddContent(74, _error);
            }));
            builder.CloseComponent();
        }
        builder.CloseElement();
    }

    private async Task Finish()
    {
        // TimeSpan.TryParse turns text such as 02:00 into 2 hours. Text it cannot parse sets the
        // localized invalid-time message, and nothing is saved.
        if (!TimeSpan.TryParse(_timeStr, out var scheduleTime))
        {
            _error = Localizer["SetupStep4_InvalidTime"];
            return;
        }
        // A pending update blocks finishing. The message is formatted with the pending version,
        // and OnFinish is not called.
        if (UpdateService.HasPendingUpdate)
        {
            _error = Localizer["Updates_RequiredBeforeSetup", UpdateService.PendingUpdateVersion];
            return;
        }
        // Setting _saving before the await lets the first re-render disable the buttons. Clearing
        // _error here drops any message from an earlier attempt.
        _saving = true;
        _error  = null;
        try
        {
            // The parent receives the parsed time. If it throws, the exception text becomes the
            // alert, and finally resets _saving whether or not the call succeeded.
            await OnFinish.InvokeAsync(scheduleTime);
        }
        catch (Exception ex)
        {
            _error = ex.Message;
        }
        finally
        {
            _saving = false;
        }
    }

    /// <summary>
    /// Forwards to the parent's OnBack; the returned task is not awaited.
    /// </summary>
    private void Back() => OnBack.InvokeAsync();
}
