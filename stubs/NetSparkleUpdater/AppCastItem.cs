// Stand-in for the NetSparkleUpdater library's appcast types (the library is not served here).
using NetSparkleUpdater.Enums;

namespace NetSparkleUpdater;

/// <summary>
/// One release offered by the appcast.
/// </summary>
public sealed class AppCastItem
{
    /// <summary>The release's version, e.g. "0.2.0".</summary>
    public string? Version { get; init; }

    /// <summary>The absolute URL of the release's installer.</summary>
    public string? DownloadLink { get; init; }
}

/// <summary>
/// The result of an update check.
/// </summary>
public sealed class UpdateInfo(UpdateStatus status, List<AppCastItem> updates)
{
    /// <summary>Whether a newer version is offered.</summary>
    public UpdateStatus Status { get; } = status;

    /// <summary>The releases newer than the running version, newest first.</summary>
    public List<AppCastItem> Updates { get; } = updates;
}

/// <summary>
/// Data of <see cref="SparkleUpdater.UpdateDetected"/>.
/// </summary>
public sealed class UpdateDetectedEventArgs(AppCastItem? latestVersion) : EventArgs
{
    /// <summary>The newest release offered.</summary>
    public AppCastItem? LatestVersion { get; } = latestVersion;
}

/// <summary>
/// Handles a failed download of <paramref name="item"/> to <paramref name="path"/>.
/// </summary>
public delegate void DownloadErrorEvent(AppCastItem item, string path, Exception exception);
