// Stand-in for the NetSparkleUpdater library's updater (the library is not served here): it reads
// a sparkle-style appcast, compares versions and downloads for real; the Windows installer run and
// the relaunch are only recorded.
using System.Reflection;
using System.Xml.Linq;
using NetSparkleUpdater.Enums;
using NetSparkleUpdater.Interfaces;

namespace NetSparkleUpdater;

/// <summary>
/// Checks an appcast feed for versions newer than the running application's and downloads them.
/// </summary>
public sealed class SparkleUpdater(string appcastUrl, ISignatureVerifier signatureVerifier) : IDisposable
{
    private static readonly XNamespace Sparkle = "http://www.andymatuschak.org/xml-namespaces/sparkle";
    private readonly HttpClient _http = new();

    /// <summary>The checker of signatures (not reproduced here).</summary>
    public ISignatureVerifier SignatureVerifier { get; } = signatureVerifier;

    /// <summary>Shows the updater's windows; null shows none.</summary>
    public IUIFactory? UIFactory { get; set; }

    /// <summary>Whether the application is started again after the installer ran.</summary>
    public bool RelaunchAfterUpdate { get; set; }

    /// <summary>The arguments passed to the downloaded installer.</summary>
    public string? CustomInstallerArguments { get; set; }

    /// <summary>Stand-in for the installer run: the command line it was asked to run, null before a download finished.</summary>
    public string? InstallerCommand { get; private set; }

    /// <summary>Stand-in for the relaunch: whether a relaunch was asked for after the installer.</summary>
    public bool RelaunchRequested { get; private set; }

    /// <summary>Raised when a check at the user's request finds a newer version.</summary>
    public event EventHandler<UpdateDetectedEventArgs>? UpdateDetected;

    /// <summary>Raised when downloading an update fails.</summary>
    public event DownloadErrorEvent? DownloadHadError;

    /// <summary>
    /// Reads the appcast and returns the releases newer than the running version; a feed that can't
    /// be read throws. The check runs on the returned task whether or not <paramref name="inBackground"/> is set.
    /// </summary>
    public async Task<UpdateInfo> CheckForUpdatesQuietly(bool inBackground)
    {
        var feed = new Uri(appcastUrl);
        var doc = XDocument.Parse(await _http.GetStringAsync(feed).ConfigureAwait(false));
        var current = Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(0, 0);
        var updates = (from item in doc.Descendants("item")
                       let enclosure = item.Element("enclosure")
                       let version = (string?)enclosure?.Attribute(Sparkle + "version") ?? (string?)item.Element(Sparkle + "version")
                       let url = (string?)enclosure?.Attribute("url")
                       let parsed = Version.TryParse(version, out var v) ? v : null
                       where url != null && parsed > current
                       orderby parsed descending
                       // A relative enclosure URL is resolved against the feed's URL.
                       select new AppCastItem { Version = version, DownloadLink = new Uri(feed, url).ToString() }).ToList();
        return new UpdateInfo(updates.Count > 0 ? UpdateStatus.UpdateAvailable : UpdateStatus.UpdateNotAvailable, updates);
    }

    /// <summary>
    /// Checks as <see cref="CheckForUpdatesQuietly"/> does, raises <see cref="UpdateDetected"/>, shows the
    /// updates and downloads the newest one, then hands it to the installer (recorded only).
    /// </summary>
    public async Task<UpdateInfo> CheckForUpdatesAtUserRequest(bool doSilentUpdateIfPossible)
    {
        var info = await CheckForUpdatesQuietly(inBackground: false).ConfigureAwait(false);
        if (info.Status != UpdateStatus.UpdateAvailable)
            return info;
        var item = info.Updates[0];
        UpdateDetected?.Invoke(this, new UpdateDetectedEventArgs(item));
        if (!doSilentUpdateIfPossible)
            UIFactory?.ShowUpdateAvailable(info.Updates);

        var path = Path.Combine(Path.GetTempPath(), "NetSparkleUpdater", Path.GetFileName(new Uri(item.DownloadLink!).LocalPath));
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            await using var download = await _http.GetStreamAsync(item.DownloadLink).ConfigureAwait(false);
            await using var file = File.Create(path);
            await download.CopyToAsync(file).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            DownloadHadError?.Invoke(item, path, ex);
            return info;
        }
        InstallerCommand = $"\"{path}\" {CustomInstallerArguments}";
        RelaunchRequested = RelaunchAfterUpdate;
        return info;
    }

    /// <summary>Releases the HTTP client.</summary>
    public void Dispose() => _http.Dispose();
}
