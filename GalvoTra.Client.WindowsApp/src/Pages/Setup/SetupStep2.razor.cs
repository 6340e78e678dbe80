/*
 * Renders the second setup step, where the user chooses folders to include: a checkbox for each
 * ready fixed drive plus free-text additional paths. OnInitialized rebuilds these choices from the
 * Paths parameter. Drive roots become checked boxes and every other path becomes a text row; with
 * no prior Paths, every drive starts checked. Checkbox toggles and row edits, removals and
 * additions all change component fields directly, and Blazor re-renders after each handler.
 * Continue is enabled only while CanAdvance finds a non-blank choice, and Advance passes the
 * merged, de-duplicated list to OnNext with an empty exclude list.
 */
using TorbeMex.Components;
using TorbeMex.Icons.Lucide.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace GalvoTra.Client.WindowsApp.Pages.Setup;

public class SetupStep2 : ComponentBase
{
    [Parameter]
    public List<string> Paths { get; set; } = [];

    [Parameter]
    public List<string> Excludes { get; set; } = [];

    [Parameter]
    public EventCallback<(List<string> Paths, List<string> Excludes)> OnNext { get; set; }

    [Parameter]
    public EventCallback OnBack { get; set; }

    [Inject]
    private IStringLocalizer<Strings> Localizer { get; set; } = null!;

    /// <summary>
    /// Sorted root paths of fixed, ready drives, filled once in OnInitialized.
    /// </summary>
    private List<string> _drivePaths = [];
    /// <summary>
    /// Checked drive roots; it only ever receives entries from _drivePaths, via OnInitialized or
    /// TogglePath.
    /// </summary>
    private HashSet<string> _selectedPaths = [];
    /// <summary>
    /// Text rows for additional paths, blank ones included; CanAdvance and Advance skip blank and
    /// whitespace-only rows.
    /// </summary>
    private List<string> _extraPaths = [];
    /// <summary>
    /// Set only by Advance when nothing is chosen, and shown below the buttons.
    /// </summary>
    private string? _error;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "space-y-5");

        builder.OpenElement(2, "p");
        builder.AddAttribute(3, "class", "text-sm text-muted-foreground");
        builder.AddContent(4, Localizer["SetupStep2_Description"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(5, "\n\n    \n    ");

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "space-y-1.5");
        builder.OpenElement(8, "label");
        builder.AddAttribute(9, "class", "text-sm font-medium");
        builder.AddContent(10, Localizer["SetupStep2_Drives"].Value);
        builder.CloseElement();

        // When drive enumeration failed or found nothing, a warning replaces the checkbox list,
        // and the user can still continue using additional paths.
        if (_drivePaths.Any())
        {
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "space-y-1.5 rounded-lg border divide-y");
            foreach (var path in _drivePaths)
            {
                // The checked state is derived from _selectedPaths on every render, and onchange
                // only toggles membership, so the set alone decides what is checked.
                var isChecked = _selectedPaths.Contains(path);
                builder.OpenElement(13, "label");
                builder.AddAttribute(14, "class", "flex cursor-pointer items-center gap-3 px-3 py-2.5 hover:bg-accent/50");
                builder.OpenElement(15, "input");
                builder.AddAttribute(16, "type", "checkbox");
                builder.AddAttribute(17, "checked", isChecked);
                builder.AddAttribute(18, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => TogglePath(path)));
                builder.AddAttribute(19, "class", "mt-0.5");
                builder.CloseElement();
                builder.AddMarkupContent(20, "\n                        ");
                builder.OpenElement(21, "p");
                builder.AddAttribute(22, "class", "flex-1 min-w-0 text-sm font-mono truncate");
                builder.AddContent(23, path);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else
        {
            builder.OpenComponent<BbAlert>(24);
            builder.AddComponentParameter(25, "Variant", AlertVariant.Warning);
            builder.AddAttribute(26, "ChildContent", (RenderFragment)(content =>
            {
                content.AddContent(27, Localizer["SetupStep2_NoDrives"].Value);
            }));
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.AddMarkupContent(28, "\n\n    \n    ");

        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class", "space-y-1.5");
        builder.OpenElement(31, "label");
        builder.AddAttribute(32, "class", "text-sm font-medium");
        builder.AddContent(33, Localizer["SetupStep2_AdditionalPaths"].Value);
        builder.CloseElement();

        // Pairs each row with its position so its edit and remove callbacks target the right list
        // slot. Each render rebuilds these closures, so indexes shift correctly after a row is
        // removed.
        foreach (var (value, index) in _extraPaths.Select((p, i) => (p, i)))
        {
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "flex gap-2");
            builder.OpenComponent<BbInput>(36);
            builder.AddComponentParameter(37, "Value", value);
            builder.AddComponentParameter(38, "ValueChanged", EventCallback.Factory.Create<string>(this, v => _extraPaths[index] = v));
            builder.AddComponentParameter(39, "Class", "flex-1 font-mono text-xs");
            builder.AddComponentParameter(40, "Placeholder", "e.g. D:\\Projects");
            builder.CloseComponent();
            builder.AddMarkupContent(41, "\n                ");
            builder.OpenComponent<BbButton>(42);
            builder.AddComponentParameter(43, "Variant", ButtonVariant.Outline);
            builder.AddComponentParameter(44, "Size", ButtonSize.Icon);
            builder.AddComponentParameter(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _extraPaths.RemoveAt(index)));
            builder.AddAttribute(46, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<LucideIcon>(47);
                content.AddComponentParameter(48, "Name", "x");
                content.AddComponentParameter(49, "Size", 14);
                content.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.OpenComponent<BbButton>(50);
        builder.AddComponentParameter(51, "Variant", ButtonVariant.Outline);
        builder.AddComponentParameter(52, "Size", ButtonSize.Small);
        // Adds an empty row, which counts for nothing until non-whitespace text is typed into it.
        builder.AddComponentParameter(53, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _extraPaths.Add(string.Empty)));
        builder.AddAttribute(54, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<LucideIcon>(55);
            content.AddComponentParameter(56, "Name", "plus");
            content.AddComponentParameter(57, "Size", 14);
            content.AddComponentParameter(58, "Class", "mr-1");
            content.CloseComponent();
            content.AddMarkupContent(59, "\n            ");
            content.AddContent(60, Localizer["SetupStep2_AddPath"].Value);
        }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(61, "\n\n    \n    ");

        builder.OpenElement(62, "div");
        builder.AddAttribute(63, "class", "flex gap-2 pt-2");
        builder.OpenComponent<BbButton>(64);
        builder.AddComponentParameter(65, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Advance));
        // The same CanAdvance check runs again inside Advance.
        builder.AddComponentParameter(66, "Disabled", !CanAdvance());
        builder.AddAttribute(67, "ChildContent", (RenderFragment)(content =>
        {
            content.AddContent(68, Localizer["SetupStep2_Continue"].Value);
            content.AddMarkupContent(69, "\n            ");
            content.OpenComponent<LucideIcon>(70);
            content.AddComponentParameter(71, "Name", "arrow-right");
            content.AddComponentParameter(72, "Size", 14);
            content.AddComponentParameter(73, "Class", "ml-2");
            content.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(74, "\n        ");
        builder.OpenComponent<BbButton>(75);
        builder.AddComponentParameter(76, "Variant", ButtonVariant.Ghost);
        builder.AddComponentParameter(77, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Back));
        builder.AddAttribute(78, "ChildContent", (RenderFragment)(content =>
        {
            content.AddContent(79, Localizer["SetupStep2_Back"].Value);
        }));
        builder.CloseComponent();
        builder.CloseElement();

        if (_error != null)
        {
            builder.OpenComponent<BbAlert>(80);
            builder.AddComponentParameter(81, "Variant", AlertVariant.Destructive);
            builder.AddAttribute(82, "ChildContent", (RenderFragment)(content =>
            {
                content.AddContent(83, _error);
            }));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        // Drives are read before Paths is split, because the split depends on which roots exist
        // now.
        _drivePaths = GetFixedDrivePaths();

        // For example, with drives C:\ and D:\ and Paths [D:\, E:\Data], D:\ is checked, C:\ is
        // unchecked and E:\Data becomes a text row. A saved root that is no longer a ready fixed
        // drive also ends up as a text row.
        if (Paths.Any())
        {
            var matched = new HashSet<string>();
            foreach (var p in Paths)
                if (_drivePaths.Contains(p)) matched.Add(p);

            _selectedPaths = matched;
            _extraPaths = Paths.Where(p => !_drivePaths.Contains(p)).ToList();
        }
        else
        {
            // On a first visit with no prior Paths, every detected drive starts checked.
            _selectedPaths = new HashSet<string>(_drivePaths);
        }
    }

    /// <summary>
    /// Lists the root directories of drives reporting DriveType.Fixed and IsReady, sorted by path.
    /// Any exception during enumeration returns an empty list, which shows the no-drives warning.
    /// </summary>
    private static List<string> GetFixedDrivePaths()
    {
        try
        {
            return DriveInfo.GetDrives()
                .Where(d => d.DriveType == DriveType.Fixed && d.IsReady)
                .Select(d => d.RootDirectory.FullName)
                .OrderBy(p => p)
                .ToList();
        }
        catch
        {
            return [];
        }
    }

    private void TogglePath(string path)
    {
        // Remove returns false when the path was absent, so one call either unchecks or checks.
        if (!_selectedPaths.Remove(path))
            _selectedPaths.Add(path);
    }

    /// <summary>
    /// True when at least one drive is checked or one row has non-whitespace text. For example, no
    /// checked drives and rows ["", "  "] gives false.
    /// </summary>
    private bool CanAdvance() =>
        _selectedPaths.Concat(_extraPaths.Where(p => !string.IsNullOrWhiteSpace(p))).Distinct().Any();

    private void Advance()
    {
        if (!CanAdvance())
        {
            // The LocalizedString converts implicitly to its string value.
            _error = Localizer["SetupStep2_NoSelectionError"];
            return;
        }

        _error = null;
        // Checked drives come first, then non-blank rows. Distinct drops only identical strings,
        // such as a row typed as "C:\" while C:\ is checked.
        var paths = _selectedPaths
            .Concat(_extraPaths.Where(p => !string.IsNullOrWhiteSpace(p)))
            .Distinct()
            .ToList();

        // Exclusions are not edited in this step, so an empty list is sent whatever the Excludes
        // parameter holds.
        OnNext.InvokeAsync((paths, new List<string>()));
    }

    /// <summary>
    /// Raises OnBack for the parent without validating or clearing _error.
    /// </summary>
    private void Back() => OnBack.InvokeAsync();
}
