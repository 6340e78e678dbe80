// Stand-in for the NetSparkleUpdater library's interfaces (the library is not served here).
using NetSparkleUpdater.Enums;

namespace NetSparkleUpdater.Interfaces;

/// <summary>
/// Checks the signatures of the appcast and the downloads.
/// </summary>
public interface ISignatureVerifier
{
    /// <summary>How strictly signatures are required.</summary>
    SecurityMode SecurityMode { get; }
}

/// <summary>
/// Shows the updater's windows to the user.
/// </summary>
public interface IUIFactory
{
    /// <summary>Shows the available updates, newest first.</summary>
    void ShowUpdateAvailable(IReadOnlyList<AppCastItem> updates);
}
