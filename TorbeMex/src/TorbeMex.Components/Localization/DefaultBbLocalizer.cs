/*
 * Maps component text keys to fixed English strings through one static table that every instance
 * shares. The indexer looks each key up there and falls back to the key itself, so a key missing
 * from the table appears verbatim in the UI instead of throwing.
 */
namespace TorbeMex.Components.Localization;

/// <summary>
/// The components' English texts, used unless the application registers its own <see cref="IBbLocalizer"/>.
/// </summary>
public class DefaultBbLocalizer : IBbLocalizer
{
    /// <summary>
    /// Keys use the dotted "Component.Purpose" form and match with the default case-sensitive
    /// ordinal string comparer. For example, "Dialog.Close" yields "Close", but "dialog.close"
    /// misses and is returned unchanged. "Pagination.PageFormat" comes back unformatted, with its
    /// {0} and {1} placeholders for the caller to fill.
    /// </summary>
    private static readonly Dictionary<string, string> Texts = new()
    {
        ["Breadcrumb.More"] = "More",
        ["Calendar.GoToNextMonth"] = "Go to next month",
        ["Calendar.GoToPreviousMonth"] = "Go to previous month",
        ["Carousel.NextSlide"] = "Next slide",
        ["Carousel.PreviousSlide"] = "Previous slide",
        ["Command.CommandList"] = "Commands",
        ["DashboardGrid.AddWidget"] = "Add widget",
        ["DashboardGrid.Loading"] = "Loading dashboard…",
        ["DashboardGrid.NoWidgets"] = "No widgets",
        ["DashboardGrid.NoWidgetsDescription"] = "Add a widget to get started.",
        ["DashboardGrid.RemoveWidget"] = "Remove widget",
        ["DashboardGrid.ResizeWidget"] = "Resize widget",
        ["DataTable.Columns"] = "Columns",
        ["DataTable.Search"] = "Search…",
        ["DataTable.ToggleColumns"] = "Toggle columns",
        ["DatePicker.OpenCalendar"] = "Open calendar",
        ["DatePicker.Placeholder"] = "Pick a date",
        ["Dialog.Close"] = "Close",
        ["Pagination.Next"] = "Next",
        ["Pagination.PageFormat"] = "Page {0} of {1}",
        ["Pagination.Previous"] = "Previous",
        ["Pagination.RowsPerPage"] = "Rows per page",
        ["Theme.BaseColor"] = "Base color",
        ["Theme.Color"] = "Color",
        ["Theme.Dark"] = "Dark",
        ["Theme.Default"] = "Default",
        ["Theme.Light"] = "Light",
        ["Theme.Mode"] = "Mode",
        ["Theme.PrimaryColor"] = "Primary color",
        ["Theme.Radius"] = "Radius",
        ["Theme.SwitchToDark"] = "Switch to dark mode",
        ["Theme.SwitchToLight"] = "Switch to light mode",
        ["Theme.Switcher.Description"] = "Customize the look of the application.",
        ["Theme.Switcher.Label"] = "Customize theme",
        ["Theme.Switcher.Title"] = "Theme",
    };

    /// <inheritdoc />
    public string this[string key] => Texts.TryGetValue(key, out var text) ? text : key;
}
