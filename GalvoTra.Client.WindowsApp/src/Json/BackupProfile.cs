namespace GalvoTra.Client.WindowsApp.Json;

/// <summary>
/// The local backup profile the setup wizard stores (backup-profile.json beside settings.json).
/// </summary>
internal sealed class BackupProfile
{
    public required List<string> Paths { get; init; }
    public required List<string> Excludes { get; init; }
    public required Guid RepositoryId { get; init; }
    /// <summary>The daily time the backup runs.</summary>
    public required TimeSpan ScheduleTime { get; init; }
    public required TimeSpan Interval { get; init; }
}
