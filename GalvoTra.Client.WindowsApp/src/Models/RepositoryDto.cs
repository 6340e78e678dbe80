namespace GalvoTra.Shared.Models;

/// <summary>
/// A server-side backup repository, as the Manager API lists it.
/// </summary>
public sealed class RepositoryDto
{
    /// <summary>The repository's id.</summary>
    public Guid Id { get; init; }
    /// <summary>The name shown to the user, the machine's name for a repository created by setup.</summary>
    public string DisplayName { get; init; } = "";
    /// <summary>What it holds; null when the server has no status for the repository yet.</summary>
    public RepositoryBackupStatusDto? BackupStatus { get; init; }
}

/// <summary>
/// What a repository holds.
/// </summary>
public sealed class RepositoryBackupStatusDto
{
    /// <summary>How many snapshots the repository holds; above zero, an auth code is needed to connect.</summary>
    public int SnapshotsCount { get; init; }
}

/// <summary>
/// An auth code the Manager API created and e-mailed; only its id comes back to the client.
/// </summary>
public sealed class AuthCodeDto
{
    /// <summary>The id the code is validated under.</summary>
    public Guid Id { get; init; }
}
