namespace GalvoTra.Shared.Models;

/// <summary>
/// A server-side backup repository, as the Manager API lists it.
/// </summary>
public sealed class RepositoryDto
{
    public Guid Id { get; init; }
    public string DisplayName { get; init; } = "";
    /// <summary>Null when the server has no status for the repository yet.</summary>
    public RepositoryBackupStatusDto? BackupStatus { get; init; }
}

/// <summary>
/// What a repository holds.
/// </summary>
public sealed class RepositoryBackupStatusDto
{
    public int SnapshotsCount { get; init; }
}

/// <summary>
/// An auth code the Manager API created and e-mailed; only its id comes back to the client.
/// </summary>
public sealed class AuthCodeDto
{
    public Guid Id { get; init; }
}
