using System.Reflection;
using System.Text.Json;
using NetSparkleUpdater;
using NetSparkleUpdater.Enums;
using NetSparkleUpdater.Interfaces;
using NetSparkleUpdater.SignatureVerifiers;
using NetSparkleUpdater.UI.WPF;
using GalvoTra.Client.WindowsApp.Json;
using GalvoTra.Client.WindowsClient;

namespace GalvoTra.Client.WindowsApp.Services;

public sealed class UpdateService : IDisposable
{
    private const double SnoozeHours = 72;
    private const string PrefsFileName = "update-prefs.json";

	private CancellationTokenSource? _cts;
	private readonly SemaphoreSlim _checkLock = new(1, 1);
	private readonly string _prefsPath;
	private UpdatePreferences _prefs;
	private readonly SparkleUpdater? _sparkle;
	private string? _pendingUpdateVersion;
	private readonly object _pendingVersionLock = new();

	/// <summary>
	/// True when the update system is configured (i.e. not a dev build).
	/// When false, all update UI should be hidden and update checks no-op.
	/// </summary>
	public bool IsUpdateEnabled =>
		!string.IsNullOrEmpty(GalvoTraClientConstants.AppCastUrl) &&
		!string.IsNullOrEmpty("h4W60aduA2/i4XQrlp8xTCs51daK5bkx/gpDuRayrb0=");

	/// <summary>The currently running app display version (e.g. "0.1.3").</summary>
	public string? CurrentVersion { get; private set; }

	/// When set, a newer version is available. Cleared when none available or skipped.
	/// Thread-safe: updates and PendingUpdateChanged are raised under a lock to prevent
	/// duplicate updates from concurrent check calls.
	public string? PendingUpdateVersion
	{
		get { lock (_pendingVersionLock) return _pendingUpdateVersion; }
		private set
		{
			lock (_pendingVersionLock)
			{
				var changed = _pendingUpdateVersion != value;
				_pendingUpdateVersion = value;
				// The event is raised while the lock is held and only when the value actually
				// changes, so two concurrent checks finding the same version raise it once;
				// handlers must not block on this service's lock from another thread.
				if (changed) InvokePendingUpdateChanged();
			}
		}
	}
	public bool HasPendingUpdate => !string.IsNullOrEmpty(PendingUpdateVersion);

	/// Raised on a background thread when the result of a check changes (e.g. so UI can show the indicator).
	public event EventHandler? PendingUpdateChanged;

	public UpdateService()
	{
		var appData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
		_prefsPath = Path.Combine(appData, "GalvoTra", PrefsFileName);
		_prefs = LoadPreferences();
		CurrentVersion = Assembly.GetExecutingAssembly().GetName().Version?.ToString(3);

		if (IsUpdateEnabled)
		{
			var verifier = new Ed25519Checker(
				SecurityMode.Strict,
				"h4W60aduA2/i4XQrlp8xTCs51daK5bkx/gpDuRayrb0=",
				"NetSparkle_Ed25519.pub",
				generateIfMissing: false,
				securityLimit: 26214400);

			_sparkle = new SparkleUpdater(
				GalvoTraClientConstants.AppCastUrl!,
				verifier)
			{
				UIFactory = new UIFactory(),
				RelaunchAfterUpdate = true,
				CustomInstallerArguments = "/passive /norestart RELAUNCH=1",
			};

			_sparkle.UpdateDetected += (sender, e) =>
			{
				var appCastItem = e.LatestVersion;
				// Detections without a version leave the pending value unchanged rather than
				// clearing it.
				if (appCastItem?.Version is not null)
					PendingUpdateVersion = appCastItem.Version;
			};

			_sparkle.DownloadHadError += (AppCastItem item, string path, Exception exception) =>
			{
				// A failed download clears the indicator; the next check sets it again if the
				// update is still available.
				PendingUpdateVersion = null;
			};
		}
		else
		{
			_sparkle = null;
		}
	}

    /// <summary>
    /// Starts the background update loop. Does nothing when updates are disabled (dev build).
    /// </summary>
    public void Start()
    {
        if (!IsUpdateEnabled)
            return;

        _cts = new CancellationTokenSource();
        // Fire-and-forget: the loop's task is not observed, so its cancellation on Dispose is not
        // reported anywhere.
        _ = RunLoopAsync(_cts.Token);
    }

    public void Dispose()
    {
        _cts?.Cancel();
        _cts?.Dispose();
        _checkLock.Dispose();
        _sparkle?.Dispose();
    }

    /// <summary>
    /// Runs an immediate check (no-op when updates are disabled). Updates PendingUpdateVersion when a newer version is found.
    /// </summary>
    public async Task<ManualCheckResult> CheckForUpdateAsync(IProgress<int>? progress = null, CancellationToken ct = default)
    {
        if (!IsUpdateEnabled)
            return ManualCheckResult.Disabled();

        try
        {
            var result = await CheckAndSetPendingInternalAsync(ct).ConfigureAwait(false);
            if (result.ErrorMessage is not null)
                return ManualCheckResult.Error(result.ErrorMessage);
            return result.Version is null
                ? ManualCheckResult.UpToDate()
                : ManualCheckResult.UpdateAvailable(result.Version);
        }
        catch (OperationCanceledException)
        {
            return ManualCheckResult.Cancelled();
        }
        catch (Exception ex)
        {
            return ManualCheckResult.Error(ex.Message);
        }
    }

    /// <summary>
    /// Downloads the update (if needed) and starts install/relaunch.
    /// No-op when updates are disabled.
    /// </summary>
    public void ApplyUpdateAndRestart()
    {
        if (!IsUpdateEnabled || _sparkle is null)
            return;
        // This is a user-initiated check with NetSparkle's UI, not a direct install of the pending
        // version, so the user sees whatever the feed offers at that moment.
        _sparkle.CheckForUpdatesAtUserRequest(doSilentUpdateIfPossible: false);
        // Do not set PendingUpdateVersion here: the update may be cancelled (e.g. user waits too long),
        // leaving the app on the old version; the next check will set it again if an update is available.
    }

    /// <summary>
    /// True when we should show the startup update prompt (pending update and not skipped or snoozed).
    /// </summary>
    public bool ShouldShowStartupPrompt()
    {
        if (!IsUpdateEnabled || !HasPendingUpdate)
            return false;
        var version = PendingUpdateVersion;
        // A skip applies to one exact version string; a newer pending version shows the prompt
        // again even though the old skip is still stored.
        if (!string.IsNullOrEmpty(_prefs.SkippedVersion) && _prefs.SkippedVersion == version)
            return false;
        // Snooze is compared in UTC, so changing the local time zone does not shorten or extend
        // it.
        if (_prefs.SnoozeUntil is not null && DateTimeOffset.UtcNow < _prefs.SnoozeUntil.Value)
            return false;
        return true;
    }

    /// <summary>Snooze startup prompt for 72 hours.</summary>
    public void Snooze()
    {
        // Snoozing at 10:00 UTC suppresses the prompt until 10:00 UTC three days later, regardless
        // of which version is pending.
        _prefs.SnoozeUntil = DateTimeOffset.UtcNow.AddHours(SnoozeHours);
        SavePreferences();
    }

    /// <summary>Skip this version so the prompt does not show again.</summary>
    public void SkipPendingVersion()
    {
        if (HasPendingUpdate)
            _prefs.SkippedVersion = PendingUpdateVersion;
        // Skipping also ends any snooze, so the stored preferences hold at most one reason to hide
        // the prompt.
        _prefs.SnoozeUntil = null;
        SavePreferences();
    }

    /// Clears the snooze and skipped version so the startup prompt can show again.
    public void ClearPreferences()
    {
        _prefs = new UpdatePreferences();
        SavePreferences();
    }

    private async Task RunLoopAsync(CancellationToken ct)
    {
        // The first background check waits 60 seconds after start, then repeats every 6 hours;
        // cancelling the token ends the loop through the exception thrown by Task.Delay.
        await Task.Delay(TimeSpan.FromSeconds(60), ct).ConfigureAwait(false);
        while (!ct.IsCancellationRequested)
        {
            // Errors are already turned into a CheckResult, so only cancellation can end this loop
            // early.
            await CheckAndSetPendingInternalAsync(ct).ConfigureAwait(false);
            await Task.Delay(TimeSpan.FromHours(6), ct).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Result of a quiet NetSparkle check: the newer version if one is available, or the error message when the check failed.
    /// </summary>
    private sealed record CheckResult(string? Version, string? ErrorMessage);

	private async Task<CheckResult> CheckAndSetPendingInternalAsync(CancellationToken ct)
	{
		// Serializes the background loop and manual checks so only one NetSparkle quiet check runs
		// at a time; waiting honours cancellation, in which case the lock is never taken and the
		// finally never releases it.
		await _checkLock.WaitAsync(ct).ConfigureAwait(false);
		try
		{
			var result = await _sparkle!.CheckForUpdatesQuietly(inBackground: false).ConfigureAwait(false);
			if (result.Status == UpdateStatus.UpdateAvailable && result.Updates.Count > 0)
			{
				var version = result.Updates[0].Version;
				if (!string.IsNullOrEmpty(version))
				{
					PendingUpdateVersion = version;
					return new CheckResult(version, null);
				}
			}

			PendingUpdateVersion = null;
			return new CheckResult(null, null);
		}
		catch (OperationCanceledException)
		{
			// Cancellation is rethrown rather than reported so CheckForUpdateAsync can map it to
			// Cancelled and the background loop can stop.
			throw;
		}
		catch (Exception ex)
		{
			// A failed check clears the pending version, so the indicator disappears until a later
			// check succeeds.
			PendingUpdateVersion = null;
			return new CheckResult(null, ex.Message);
		}
		finally
		{
			_checkLock.Release();
		}
	}

	private void InvokePendingUpdateChanged()
	{
		try
		{
			PendingUpdateChanged?.Invoke(this, EventArgs.Empty);
		}
		catch
		{
			// Swallow exceptions from UI/subscribers to keep the update loop running.
		}
	}

	private UpdatePreferences LoadPreferences()
	{
		try
		{
			if (File.Exists(_prefsPath))
			{
				var json = File.ReadAllText(_prefsPath);
				// A missing, unreadable or null-deserializing file falls back to defaults, meaning
				// no skip and no snooze.
				return JsonSerializer.Deserialize(json, WindowsAppJsonContext.Default.UpdatePreferences) ?? new UpdatePreferences();
			}
		}
		catch
		{
			// ignore
		}
		return new UpdatePreferences();
	}

	private void SavePreferences()
	{
		try
		{
			var dir = Path.GetDirectoryName(_prefsPath);
			if (!string.IsNullOrEmpty(dir))
				Directory.CreateDirectory(dir);
			var json = JsonSerializer.Serialize(_prefs, WindowsAppJsonContext.Default.UpdatePreferences);
			// Save failures are ignored, so a choice may last only for the current session.
			File.WriteAllText(_prefsPath, json);
		}
		catch
		{
			// ignore
		}
	}
}

public sealed class UpdatePreferences
{
    public string? SkippedVersion { get; set; }
    public DateTimeOffset? SnoozeUntil { get; set; }
}
