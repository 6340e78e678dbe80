/*
 * Renders one wizard step as a hand-built render tree in which the user picks how to obtain a
 * repository: create a new one, reuse an empty one found for this machine, or connect an existing
 * one. OnInitializedAsync loads the repository list and the empty-repository candidate through
 * SetupService, picks defaults, then lets InitialSelection override them. Connecting a repository
 * that has snapshots requires requesting an auth code and then validating the typed code before
 * Continue is enabled. All of this state lives in private fields that the render methods read on
 * each render. Any change of strategy or repository discards the auth-code state, and Advance
 * packages the choice into a RepositorySelectionResult for OnNext.
 */
using System.Linq;
using System.Linq.Expressions;
using TorbeMex.Components;
using TorbeMex.Icons.Lucide.Components;
using TorbeMex.Primitives;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using GalvoTra.Client.WindowsApp.Services;

namespace GalvoTra.Client.WindowsApp.Pages.Setup;

/// <summary>
/// Schritt 3 des First-Run-Wizards: Repository wählen.
/// Fordert bei Auswahl eines vorhandenen Repos (mit Snapshots) einen AuthCode an
/// und validiert den eingegebenen Code.
/// </summary>
public class SetupStep3 : ComponentBase
{
    /// <summary>
    /// Raised only from Advance, and only after CanAdvance has returned true.
    /// </summary>
    [Parameter] public EventCallback<RepositorySelectionResult> OnNext { get; set; }
    [Parameter] public EventCallback OnBack { get; set; }

    /// <summary>Optionaler Initialzustand (z.B. beim Zurück-Navigieren).</summary>
    [Parameter] public RepositorySelectionResult? InitialSelection { get; set; }

    [Inject] private IStringLocalizer<Strings> Localizer { get; set; } = null!;
    [Inject] private SetupService Setup { get; set; } = null!;

    /// <summary>
    /// Starts true so the first render shows the loader and CanAdvance refuses. The finally block
    /// in OnInitializedAsync clears it even when loading fails.
    /// </summary>
    private bool _loading = true;
    private bool _requestingCode;
    private bool _validatingCode;
    private string? _error;

    private List<RepositoryDto> _repositories = new();
    private List<SelectOption<Guid>> _repositoryOptions = new();
    /// <summary>
    /// Non-null only when FindEmptyRepositoryByMachineNameAsync returned a repository. It controls
    /// whether the ReuseEmpty option is shown and whether ReuseEmpty counts as advanceable.
    /// </summary>
    private RepositoryDto? _sameNameEmptyRepo;

    private RepositoryStrategy _strategy = RepositoryStrategy.CreateNew;
    /// <summary>
    /// Guid.Empty means no repository is chosen, and CanAdvance rejects that for ConnectExisting.
    /// </summary>
    private Guid _selectedRepositoryId;
    private string _authCode = string.Empty;
    /// <summary>
    /// Set by RequestAuthCodeAsync. While it has a value, the validate and resend buttons are
    /// shown; ResetAuthCodeState sets it back to null.
    /// </summary>
    private Guid? _authCodeId;
    private bool _authCodeValidated;

    /// <summary>
    /// Yields 0 when no listed repository matches, when BackupStatus is null, or when nothing is
    /// selected. Example: the selected repository reports 3 snapshots, giving 3, so the warning and
    /// the code form appear and CanAdvance demands a validated code.
    /// </summary>
    private int _selectedSnapshotCount
        => _repositories.FirstOrDefault(r => r.Id == _selectedRepositoryId)?.BackupStatus?.SnapshotsCount ?? 0;

    /// <summary>
    /// Each call site uses its own fixed sequence number, including the ones inside conditional
    /// branches, so the diff can match frames between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "space-y-5");

        builder.OpenElement(2, "p");
        builder.AddAttribute(3, "class", "text-sm text-muted-foreground");
        builder.AddContent(4, Localizer["SetupStep3_Description"].Value);
        builder.CloseElement();

        if (_loading)
        {
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "flex items-center gap-2 text-sm text-muted-foreground");
            AddIcon(builder, 7, "loader", 16, "animate-spin");
            builder.AddMarkupContent(8, " ");
            builder.AddContent(9, Localizer["SetupStep3_Loading"].Value);
            builder.CloseElement();
        }
        else
        {
            builder.OpenComponent<BbRadioGroup<RepositoryStrategy>>(10);
            builder.AddComponentParameter(11, "Value", _strategy);
            // Changes go through OnStrategyChanged, which also clears the auth-code state and the
            // error.
            builder.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<RepositoryStrategy>(this, OnStrategyChanged));
            builder.AddComponentParameter(13, "Class", "space-y-3");
            // The cast turns the method group into a fragment, so the options are built from the
            // field values at render time.
            builder.AddComponentParameter(14, "ChildContent", (RenderFragment)BuildStrategyOptions);
            builder.CloseComponent();
        }

        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "flex gap-2 pt-2");
        // Disabled while a code request or validation is in flight, as well as when CanAdvance
        // fails. Advance checks CanAdvance again itself.
        AddButton(builder, 17, EventCallback.Factory.Create<MouseEventArgs>(this, Advance),
            !CanAdvance() || _requestingCode || _validatingCode, null, null,
            content =>
            {
                content.AddContent(0, Localizer["SetupStep3_Continue"].Value);
                content.AddMarkupContent(1, " ");
                AddIcon(content, 2, "arrow-right", 14, "ml-2");
            });
        builder.AddMarkupContent(18, " ");
        AddButton(builder, 19, EventCallback.Factory.Create<MouseEventArgs>(this, Back),
            null, ButtonVariant.Ghost, null,
            content => content.AddContent(0, Localizer["SetupStep3_Back"].Value));
        builder.CloseElement();

        // Set by the load, request and validate failures. It is cleared when the strategy or
        // repository changes and when a request or validation starts.
        if (_error != null)
        {
            builder.OpenComponent<BbAlert>(20);
            builder.AddComponentParameter(21, "Variant", AlertVariant.Destructive);
            builder.AddComponentParameter(22, "ChildContent", (RenderFragment)(content => content.AddContent(0, _error)));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// CreateNew is always offered. ReuseEmpty appears only if an empty repository was found, and
    /// ConnectExisting only if at least one repository is listed. The picker is attached only while
    /// ConnectExisting is the selected strategy.
    /// </summary>
    private void BuildStrategyOptions(RenderTreeBuilder builder)
    {
        AddStrategyOption(builder, 0, RepositoryStrategy.CreateNew, "repo-create-new",
            Localizer["SetupStep3_CreateNew"].Value,
            Localizer["SetupStep3_CreateNewHint"].Value,
            null);

        if (_sameNameEmptyRepo != null)
        {
            // The localized template receives the empty repository's DisplayName as its format
            // argument.
            AddStrategyOption(builder, 1, RepositoryStrategy.ReuseEmpty, "repo-reuse-empty",
                string.Format(Localizer["SetupStep3_ReuseEmpty"].Value, _sameNameEmptyRepo.DisplayName),
                Localizer["SetupStep3_ReuseEmptyHint"].Value,
                null);
        }

        if (_repositories.Any())
        {
            AddStrategyOption(builder, 2, RepositoryStrategy.ConnectExisting, "repo-connect-existing",
                Localizer["SetupStep3_ConnectExisting"].Value,
                Localizer["SetupStep3_ConnectExistingHint"].Value,
                _strategy == RepositoryStrategy.ConnectExisting ? BuildRepositoryPicker : null);
        }
    }

    /// <summary>
    /// The region gives the inner frames their own sequence space starting at 0, so the same method
    /// can be called for several options. The label's for attribute reuses the id given to the
    /// radio item.
    /// </summary>
    private static void AddStrategyOption(RenderTreeBuilder builder, int sequence, RepositoryStrategy value,
        string id, string label, string hint, RenderFragment? details)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "rounded-lg border p-3");
        builder.OpenComponent<BbRadioGroupItem<RepositoryStrategy>>(2);
        builder.AddComponentParameter(3, "Value", value);
        builder.AddComponentParameter(4, "Id", id);
        builder.CloseComponent();
        builder.AddMarkupContent(5, " ");
        builder.OpenElement(6, "label");
        builder.AddAttribute(7, "for", id);
        builder.AddAttribute(8, "class", "ml-2 text-sm font-medium");
        builder.AddContent(9, label);
        builder.CloseElement();
        builder.AddMarkupContent(10, " ");
        builder.OpenElement(11, "p");
        builder.AddAttribute(12, "class", "pl-6 text-xs text-muted-foreground");
        builder.AddContent(13, hint);
        builder.CloseElement();
        builder.AddContent(14, details);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// The select is bound to _selectedRepositoryId through OnRepositoryChanged. Repositories
    /// without snapshots show nothing beyond the select.
    /// </summary>
    private void BuildRepositoryPicker(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pl-6 pt-3");

        builder.OpenComponent<BbSelect<Guid>>(2);
        builder.AddComponentParameter(3, "Value", _selectedRepositoryId);
        builder.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<Guid>(this, OnRepositoryChanged));
        builder.AddComponentParameter(5, "Options", _repositoryOptions);
        builder.AddComponentParameter(6, "Placeholder", Localizer["SetupStep3_SelectRepository"].Value);
        builder.CloseComponent();

        if (_selectedSnapshotCount > 0)
        {
            AddAlert(builder, 7, AlertVariant.Warning, "alert-triangle", Localizer["SetupStep3_NonEmptyWarning"].Value);

            // After a successful validation, the form is replaced by a success alert until the
            // auth-code state is reset.
            if (!_authCodeValidated)
            {
                // Wrapped in a region because BuildAuthCodeForm numbers its own frames from 0,
                // which would otherwise collide with this method's numbers.
                builder.OpenRegion(8);
                BuildAuthCodeForm(builder);
                builder.CloseRegion();
            }
            else
            {
                AddAlert(builder, 9, AlertVariant.Success, "check-circle", Localizer["SetupStep3_AuthCodeValidated"].Value);
            }
        }

        builder.CloseElement();
    }

    /// <summary>
    /// The second row with validate and resend appears only once a code has been requested, i.e.
    /// once _authCodeId has a value.
    /// </summary>
    private void BuildAuthCodeForm(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mt-3 space-y-2 rounded-md bg-muted/50 p-3");

        builder.OpenElement(2, "p");
        builder.AddAttribute(3, "class", "text-sm");
        builder.AddContent(4, Localizer["SetupStep3_AuthCodePrompt"].Value);
        builder.CloseElement();

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "flex gap-2");
        builder.OpenComponent<BbInput>(7);
        builder.AddComponentParameter(8, "Placeholder", Localizer["SetupStep3_AuthCodePlaceholder"].Value);
        builder.AddComponentParameter(9, "Class", "w-40 uppercase");
        builder.AddComponentParameter(10, "Value", _authCode);
        // Stores the raw text only; ValidateAuthCodeAsync trims it before sending.
        builder.AddComponentParameter(11, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => _authCode = value));
        builder.AddComponentParameter(12, "ValueExpression", (Expression<Func<string>>)(() => _authCode));
        builder.CloseComponent();
        builder.AddMarkupContent(13, " ");
        AddButton(builder, 14, EventCallback.Factory.Create<MouseEventArgs>(this, RequestAuthCodeAsync),
            _requestingCode, ButtonVariant.Outline, ButtonSize.Small,
            content =>
            {
                if (_requestingCode)
                {
                    AddIcon(content, 0, "loader", 14, "mr-2 animate-spin");
                }
                content.AddContent(1, Localizer["SetupStep3_RequestAuthCode"].Value);
            });
        builder.CloseElement();

        if (_authCodeId.HasValue)
        {
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "flex gap-2");
            AddButton(builder, 17, EventCallback.Factory.Create<MouseEventArgs>(this, ValidateAuthCodeAsync),
                _validatingCode, null, ButtonSize.Small,
                content =>
                {
                    if (_validatingCode)
                    {
                        AddIcon(content, 0, "loader", 14, "mr-2 animate-spin");
                    }
                    content.AddContent(1, Localizer["SetupStep3_ValidateAuthCode"].Value);
                });
            builder.AddMarkupContent(18, " ");
            // Resending reuses RequestAuthCodeAsync. The new code id replaces the old one and
            // clears any earlier validation.
            AddButton(builder, 19, EventCallback.Factory.Create<MouseEventArgs>(this, RequestAuthCodeAsync),
                _requestingCode, ButtonVariant.Ghost, ButtonSize.Small,
                content => content.AddContent(0, Localizer["SetupStep3_ResendAuthCode"].Value));
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Wraps an icon and a text span in an alert with a top margin, inside its own sequence region.
    /// </summary>
    private static void AddAlert(RenderTreeBuilder builder, int sequence, AlertVariant variant, string icon, string text)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<BbAlert>(0);
        builder.AddComponentParameter(1, "Variant", variant);
        builder.AddComponentParameter(2, "Class", "mt-3");
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(content =>
        {
            AddIcon(content, 0, icon, 16, "mr-2 shrink-0");
            content.AddMarkupContent(1, " ");
            content.OpenElement(2, "span");
            content.AddAttribute(3, "class", "text-sm");
            content.AddContent(4, text);
            content.CloseElement();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// A null argument leaves that parameter unset on BbButton. Example: the Back button passes
    /// null disabled, Ghost and null size, so only Variant is added next to onclick and
    /// ChildContent.
    /// </summary>
    private static void AddButton(RenderTreeBuilder builder, int sequence, EventCallback<MouseEventArgs> onClick,
        bool? disabled, ButtonVariant? variant, ButtonSize? size, RenderFragment content)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<BbButton>(0);
        builder.AddComponentParameter(1, "onclick", onClick);
        if (disabled.HasValue)
        {
            builder.AddComponentParameter(2, "Disabled", disabled.Value);
        }
        if (variant.HasValue)
        {
            builder.AddComponentParameter(3, "Variant", variant.Value);
        }
        if (size.HasValue)
        {
            builder.AddComponentParameter(4, "Size", size.Value);
        }
        builder.AddComponentParameter(5, "ChildContent", content);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private static void AddIcon(RenderTreeBuilder builder, int sequence, string name, int size, string cssClass)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<LucideIcon>(0);
        builder.AddComponentParameter(1, "Name", name);
        builder.AddComponentParameter(2, "Size", size);
        builder.AddComponentParameter(3, "Class", cssClass);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Order matters: the list and option labels come first ("Name (count)" with the count
    /// defaulting to 0), then the empty-repository lookup, then the first-repository preselection,
    /// and the initial selection last. A failure keeps whatever was assigned before it and shows
    /// the error.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        try
        {
            _repositories = await Setup.ListExistingRepositoriesAsync();
            _repositoryOptions = _repositories
                .Select(r => new SelectOption<Guid>(
                    r.Id,
                    $"{r.DisplayName} ({string.Format(Localizer["SetupStep3_SnapshotCount"].Value, r.BackupStatus?.SnapshotsCount ?? 0)})"))
                .ToList();

            _sameNameEmptyRepo = await Setup.FindEmptyRepositoryByMachineNameAsync();
            if (_sameNameEmptyRepo != null)
            {
                // A found empty repository becomes the default strategy instead of CreateNew.
                _strategy = RepositoryStrategy.ReuseEmpty;
            }

            if (_repositories.Count > 0)
            {
                // Preselects the first repository so ConnectExisting has a value without the user
                // touching the select.
                _selectedRepositoryId = _repositories[0].Id;
            }

            // Runs last so a restored selection overrides the defaults set above.
            ApplyInitialSelection();
        }
        catch (Exception ex)
        {
            _error = $"{Localizer["SetupStep3_LoadError"].Value} {ex.Message}";
        }
        finally
        {
            _loading = false;
        }
    }

    /// <summary>
    /// The strategy is copied as given. The repository id is taken only for ConnectExisting and
    /// only while that id is still in the loaded list; otherwise the first-repository preselection
    /// stays. No auth code is restored, so a repository with snapshots must be validated again. A
    /// restored ReuseEmpty with no empty repository found leaves Continue disabled.
    /// </summary>
    private void ApplyInitialSelection()
    {
        if (InitialSelection == null)
        {
            return;
        }

        _strategy = InitialSelection.Strategy;

        if (_strategy == RepositoryStrategy.ConnectExisting
            && InitialSelection.RepositoryId.HasValue
            && _repositories.Any(r => r.Id == InitialSelection.RepositoryId.Value))
        {
            _selectedRepositoryId = InitialSelection.RepositoryId.Value;
        }
    }

    /// <summary>
    /// Example: ConnectExisting on a repository with 0 snapshots gives true. With 5 snapshots it
    /// gives true only after a validated code. Unknown enum values give false.
    /// </summary>
    private bool CanAdvance()
    {
        if (_loading) return false;
        return _strategy switch
        {
            RepositoryStrategy.CreateNew => true,
            RepositoryStrategy.ReuseEmpty => _sameNameEmptyRepo != null,
            RepositoryStrategy.ConnectExisting =>
                _selectedRepositoryId != Guid.Empty
                && (_selectedSnapshotCount == 0 || _authCodeValidated),
            _ => false
        };
    }

    /// <summary>
    /// The repository id is captured before the await so the check below can compare it. On failure
    /// the previous _authCodeId is kept and only the error is shown.
    /// </summary>
    private async Task RequestAuthCodeAsync()
    {
        _error = null;
        _requestingCode = true;
        try
        {
            var repositoryId = _selectedRepositoryId;
            var dto = await Setup.CreateAuthCodeAsync(repositoryId, "backup-password");
            // A code that arrives after another repository was picked belongs to that earlier
            // request and is dropped.
            if (repositoryId != _selectedRepositoryId) return;
            _authCodeId = dto.Id;
            _authCodeValidated = false;
        }
        catch (Exception ex)
        {
            _error = $"{Localizer["SetupStep3_AuthCodeRequestError"].Value} {ex.Message}";
        }
        finally
        {
            _requestingCode = false;
        }
    }

    /// <summary>
    /// Returns without doing anything until a code has been requested. Any exception counts as a
    /// failed validation and clears the flag.
    /// </summary>
    private async Task ValidateAuthCodeAsync()
    {
        if (_authCodeId == null) return;
        _error = null;
        _validatingCode = true;
        try
        {
            var authCodeId = _authCodeId.Value;
            await Setup.ValidateAuthCodeAsync(authCodeId, _authCode.Trim());
            // Counts only while that code is still the current one: a change of repository or
            // strategy meanwhile, or a new code, dropped it.
            _authCodeValidated = authCodeId == _authCodeId;
        }
        catch (Exception ex)
        {
            _error = $"{Localizer["SetupStep3_AuthCodeValidateError"].Value} {ex.Message}";
            _authCodeValidated = false;
        }
        finally
        {
            _validatingCode = false;
        }
    }

    /// <summary>
    /// Switching strategy throws away the typed code, the requested code and any validation.
    /// </summary>
    private void OnStrategyChanged(RepositoryStrategy strategy)
    {
        _strategy = strategy;
        ResetAuthCodeState();
        _error = null;
    }

    /// <summary>
    /// A different repository needs its own code, so the auth-code state is reset.
    /// </summary>
    private void OnRepositoryChanged(Guid repositoryId)
    {
        _selectedRepositoryId = repositoryId;
        ResetAuthCodeState();
        _error = null;
    }

    private void ResetAuthCodeState()
    {
        _authCode = string.Empty;
        _authCodeId = null;
        _authCodeValidated = false;
    }

    /// <summary>
    /// Rechecks CanAdvance before building the result. ReuseEmpty sends the empty repository's id.
    /// ConnectExisting attaches the auth code id only when the chosen repository has snapshots. The
    /// throwing arm covers enum values that CanAdvance already rejects.
    /// </summary>
    private void Advance()
    {
        if (!CanAdvance()) return;

        var result = _strategy switch
        {
            RepositoryStrategy.CreateNew =>
                new RepositorySelectionResult(RepositoryStrategy.CreateNew),
            RepositoryStrategy.ReuseEmpty =>
                new RepositorySelectionResult(
                    RepositoryStrategy.ReuseEmpty,
                    RepositoryId: _sameNameEmptyRepo!.Id),
            RepositoryStrategy.ConnectExisting =>
                new RepositorySelectionResult(
                    RepositoryStrategy.ConnectExisting,
                    RepositoryId: _selectedRepositoryId,
                    AuthCodeId: _selectedSnapshotCount > 0 ? _authCodeId : null),
            _ => throw new InvalidOperationException()
        };
        // The returned task is not awaited, so Advance returns before the parent's handler
        // completes.
        OnNext.InvokeAsync(result);
    }

    private void Back()
    {
        // Only notifies the parent; the current selection is not passed back.
        OnBack.InvokeAsync();
    }
}
