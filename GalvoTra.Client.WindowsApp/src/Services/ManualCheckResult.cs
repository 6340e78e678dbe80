/*
 * Immutable outcome of a manually triggered update check, built through static factories that each
 * set only the fields for one outcome.
 */
namespace GalvoTra.Client.WindowsApp.Services;

public sealed record ManualCheckResult
{
    public bool HasUpdate { get; init; }
    public string? Version { get; init; }
    public string? ErrorMessage { get; init; }
    public bool IsDisabled { get; init; }
    public bool IsCancelled { get; init; }

    /// <summary>
    /// Leaves every flag false and both strings null, so this case is marked only by nothing else
    /// being set.
    /// </summary>
    public static ManualCheckResult UpToDate() => new();

    public static ManualCheckResult UpdateAvailable(string version) => new()
    {
        HasUpdate = true,
        Version = version,
    };

    public static ManualCheckResult Error(string message) => new() { ErrorMessage = message };

    public static ManualCheckResult Disabled() => new() { IsDisabled = true };

    public static ManualCheckResult Cancelled() => new() { IsCancelled = true };
}
