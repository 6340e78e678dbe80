// Stand-in for the NetSparkleUpdater library's WPF windows (WPF does not run here): it only
// records what it was asked to show.
using NetSparkleUpdater.Interfaces;

namespace NetSparkleUpdater.UI.WPF;

/// <summary>
/// Records the updates it was asked to show instead of opening a window.
/// </summary>
public sealed class UIFactory : IUIFactory
{
    /// <summary>The updates last shown, or null if none were.</summary>
    public IReadOnlyList<AppCastItem>? ShownUpdates { get; private set; }

    /// <inheritdoc />
    public void ShowUpdateAvailable(IReadOnlyList<AppCastItem> updates) => ShownUpdates = updates;
}
