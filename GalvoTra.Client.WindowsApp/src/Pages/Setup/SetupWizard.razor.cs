/*
 * Drives the four-step setup flow at /setup. A single _step counter from 1 to 4 picks which step
 * component to render, and each step's completion callback stores that step's result in a field
 * and advances the counter. Paths, excludes and the repository choice are kept here and passed
 * back into steps 2–4, so going back shows earlier input. Step 4's finish callback runs
 * provisioning through SetupService behind a loading view that shows progress messages. It then
 * navigates to the root page on success or shows the failure in an alert.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TorbeMex.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using GalvoTra.Client.WindowsApp.Services;

namespace GalvoTra.Client.WindowsApp.Pages.Setup;

[Route("/setup")]
public class SetupWizard : ComponentBase
{
    [Inject] private IStringLocalizer<Strings> Localizer { get; set; } = default!;
    [Inject] private NavigationManager         Nav       { get; set; } = default!;
    [Inject] private SetupService              Setup     { get; set; } = default!;

    /// <summary>
    /// The current step, from 1 to 4, drives the header text, the progress bars, the title and
    /// which step component renders. The Back callbacks decrement it and each completion method
    /// increments it.
    /// </summary>
    private int                _step     = 1;
    private string?            _error;
    private bool               _isLoading;
    private string             _loadingMessage = "Please wait…";
    private List<string>       _paths    = new();
    private List<string>       _excludes = new();
    /// <summary>
    /// Defaults to creating a new repository until step 3 reports a choice; it is passed back as
    /// InitialSelection whenever step 3 is shown again.
    /// </summary>
    private RepositorySelectionResult _repositorySelection = new(RepositoryStrategy.CreateNew);

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(content =>
        {
            content.AddContent(2, Localizer["PageTitle_Setup"]);
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "flex min-h-[80vh] items-center justify-center");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "w-full max-w-lg space-y-6");
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "space-y-2");
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "flex items-center gap-2 text-xs text-muted-foreground");
        builder.OpenElement(12, "span");
        // The localized Setup_Step format is filled with the current step and the fixed total of
        // 4.
        builder.AddContent(13, string.Format(Localizer["Setup_Step"], _step, 4));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(14, "\r\n            ");
        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "flex gap-1");
        // There is one bar per step. Bars up to and including the current step use the primary
        // colour, so on step 2 two bars are filled and two are muted.
        for (int i = 1; i <= 4; i++)
        {
            var barClass = i <= _step
                ? "h-1.5 flex-1 rounded-full bg-primary"
                : "h-1.5 flex-1 rounded-full bg-muted";
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", barClass);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(19, "\n            ");
        builder.OpenElement(20, "h1");
        builder.AddAttribute(21, "class", "text-xl font-bold");
        builder.AddContent(22, StepTitle(_step));
        builder.CloseElement();
        builder.CloseElement();
        // While provisioning runs, the loader replaces the step component entirely, so the step-4
        // component leaves the render tree. After a failure a new one is rendered with its default
        // time.
        if (_isLoading)
        {
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "flex flex-col items-center justify-center gap-4 py-12");
            builder.AddMarkupContent(25, "<svg class=\"h-8 w-8 animate-spin text-primary\" xmlns=\"http://www.w3.org/2000/svg\" fill=\"none\" viewBox=\"0 0 24 24\"><circle class=\"opacity-25\" cx=\"12\" cy=\"12\" r=\"10\" stroke=\"currentColor\" stroke-width=\"4\"></circle>\n                    <path class=\"opacity-75\" fill=\"currentColor\" d=\"M4 12a8 8 0 018-8V0C5.373 0 0 5.373 0 12h4zm2 5.291A7.962 7.962 0 014 12H0c0 3.042 1.135 5.824 3 7.938l3-2.647z\"></path></svg>\n                ");
            builder.OpenElement(26, "p");
            builder.AddAttribute(27, "class", "text-sm text-muted-foreground");
            builder.AddContent(28, _loadingMessage);
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            if (_step == 1)
            {
                builder.OpenComponent<SetupStep1>(29);
                builder.AddComponentParameter(30, "OnNext", EventCallback.Factory.Create(this, OnStep1Complete));
                builder.CloseComponent();
            }
            if (_step == 2)
            {
                builder.OpenComponent<SetupStep2>(31);
                builder.AddComponentParameter(32, "OnNext", EventCallback.Factory.Create<(List<string> Paths, List<string> Excludes)>(this, OnStep2Complete));
                // Step 1 gets no OnBack, so no back action can take the counter below 1.
                builder.AddComponentParameter(33, "OnBack", EventCallback.Factory.Create(this, () => _step--));
                builder.AddComponentParameter(34, "Paths", _paths);
                builder.AddComponentParameter(35, "Excludes", _excludes);
                builder.CloseComponent();
            }
            if (_step == 3)
            {
                builder.OpenComponent<SetupStep3>(36);
                builder.AddComponentParameter(37, "OnNext", EventCallback.Factory.Create<RepositorySelectionResult>(this, OnStep3Complete));
                builder.AddComponentParameter(38, "OnBack", EventCallback.Factory.Create(this, () => _step--));
                builder.AddComponentParameter(39, "InitialSelection", _repositorySelection);
                builder.CloseComponent();
            }
            if (_step == 4)
            {
                builder.OpenComponent<SetupStep4>(40);
                builder.AddComponentParameter(41, "OnFinish", EventCallback.Factory.Create<TimeSpan>(this, OnFinish));
                builder.AddComponentParameter(42, "OnBack", EventCallback.Factory.Create(this, () => _step--));
                builder.AddComponentParameter(43, "Paths", _paths);
                builder.AddComponentParameter(44, "Excludes", _excludes);
                builder.CloseComponent();
            }
        }
        if (_error != null)
        {
            builder.OpenComponent<BbAlert>(45);
            builder.AddComponentParameter(46, "Variant", AlertVariant.Destructive);
            builder.AddAttribute(47, "ChildContent", (RenderFragment)(content =>
            {
                content.AddContent(48, _error);
            }));
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Any step outside 1–4 gets an empty title.
    /// </summary>
    private string StepTitle(int step) => step switch
    {
        1 => Localizer["Setup_Step1Title"],
        2 => Localizer["Setup_Step2Title"],
        3 => Localizer["Setup_Step3Title"],
        4 => Localizer["Setup_Step4Title"],
        _ => string.Empty,
    };

    private void OnStep1Complete()
    {
        _error = null;
        _step++;
    }

    /// <summary>
    /// Stores the lists received from step 2 by reference, so step 4 and provisioning see exactly
    /// these instances.
    /// </summary>
    private void OnStep2Complete((List<string> Paths, List<string> Excludes) args)
    {
        _paths    = args.Paths;
        _excludes = args.Excludes;
        _error    = null;
        _step++;
    }

    private void OnStep3Complete(RepositorySelectionResult result)
    {
        _repositorySelection = result;
        _error = null;
        _step++;
    }

    /// <summary>
    /// Runs after SetupStep4 has checked the time and the update state. Exceptions are caught here,
    /// so SetupStep4's own catch does not see provisioning failures. They appear in this
    /// component's alert instead, prefixed with "Setup failed: ".
    /// </summary>
    private async Task OnFinish(TimeSpan scheduleTime)
    {
        _error            = null;
        _isLoading        = true;
        _loadingMessage   = Localizer["Setup_SettingUp"];
        // Each progress report replaces the loading message and requests a re-render through
        // InvokeAsync, which runs StateHasChanged on the component's dispatcher.
        var progress      = new Progress<string>(msg =>
        {
            _loadingMessage = msg;
            InvokeAsync(StateHasChanged);
        });
        try
        {
            // Passes everything collected by steps 2–4, plus the chosen time and a fixed six-hour
            // span, together with the progress sink.
            await Setup.ProvisionProfileAsync(_paths, _excludes, _repositorySelection, scheduleTime, TimeSpan.FromHours(6), progress);
            // Navigates to the root page only after provisioning completes; replace: false keeps
            // the setup page in history.
            Nav.NavigateTo("/", replace: false);
        }
        catch (Exception ex)
        {
            _error = "Setup failed: " + ex.Message;
        }
        finally
        {
            // Clearing the loading flag on both paths returns the user to step 4 after a failure,
            // since _step is still 4.
            _isLoading = false;
        }
    }
}
