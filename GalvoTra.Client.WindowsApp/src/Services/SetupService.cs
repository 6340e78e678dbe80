using System.Text.Json;
using GalvoTra.Client.WindowsApp.Json;
using Microsoft.Extensions.Localization;

namespace GalvoTra.Client.WindowsApp.Services;

/// <summary>
/// The setup wizard's client of the Manager API: lists repositories, creates and validates auth
/// codes, and provisions the backup profile. Its calls carry the session's token.
/// </summary>
internal sealed class SetupService(AppStateService state, AppSettingsStore settings, IStringLocalizer<Strings> localizer)
{
    private const string ProfileFileName = "backup-profile.json";
    private static WindowsAppJsonContext Json => WindowsAppJsonContext.Default;

    /// <summary>Lists the user's repositories on the server.</summary>
    public Task<List<RepositoryDto>> ListExistingRepositoriesAsync() =>
        state.Api.SendCheckedAsync(HttpMethod.Get, "api/repositories").ReadAsync(Json.ListRepositoryDto);

    /// <summary>The repository named after this computer that holds no snapshots, or null.</summary>
    public async Task<RepositoryDto?> FindEmptyRepositoryByMachineNameAsync() =>
        (await ListExistingRepositoriesAsync()).FirstOrDefault(r =>
            string.Equals(r.DisplayName, Environment.MachineName, StringComparison.OrdinalIgnoreCase)
            && (r.BackupStatus?.SnapshotsCount ?? 0) == 0);

    /// <summary>Has the server send the user an auth code for the repository and scope.</summary>
    public Task<AuthCodeDto> CreateAuthCodeAsync(Guid repositoryId, string scope) =>
        state.Api.PostCheckedAsync("api/auth-codes", new CreateAuthCodeRequest { RepositoryId = repositoryId, Scope = scope }, Json.CreateAuthCodeRequest)
            .ReadAsync(Json.AuthCodeDto);

    /// <summary>Checks the typed code; a wrong one throws with the server's message.</summary>
    public async Task ValidateAuthCodeAsync(Guid authCodeId, string code) =>
        (await state.Api.PostCheckedAsync($"api/auth-codes/{authCodeId}/validate", new ValidateAuthCodeRequest { Code = code }, Json.ValidateAuthCodeRequest)).Dispose();

    /// <summary>
    /// Creates the repository (CreateNew, named after this computer) or takes the chosen one, sends
    /// the excludes, requests the backup credential (with the validated auth code, if any), stores
    /// the local backup profile and marks the client configured, reporting each step.
    /// </summary>
    public async Task ProvisionProfileAsync(List<string> paths, List<string> excludes, RepositorySelectionResult selection,
        TimeSpan scheduleTime, TimeSpan interval, IProgress<string> progress)
    {
        var repositoryId = selection.RepositoryId ?? Guid.Empty;
        if (selection.Strategy == RepositoryStrategy.CreateNew)
        {
            progress.Report(localizer["Setup_CreatingRepository"]);
            repositoryId = (await state.Api.PostCheckedAsync("api/repositories",
                new CreateRepositoryRequest { DisplayName = Environment.MachineName }, Json.CreateRepositoryRequest).ReadAsync(Json.RepositoryDto)).Id;
        }

        progress.Report(localizer["Setup_SendingExcludes"]);
        (await state.Api.PostCheckedAsync($"api/repositories/{repositoryId}/excludes",
            new AddExcludesRequest { Patterns = [.. excludes] }, Json.AddExcludesRequest)).Dispose();

        progress.Report(localizer["Setup_RequestingCredential"]);
        (await state.Api.PostCheckedAsync($"api/repositories/{repositoryId}/credentials",
            new CreateBackupCredentialRequest { Role = "backup", DisplayName = Environment.MachineName, AuthCodeId = selection.AuthCodeId },
            Json.CreateBackupCredentialRequest)).Dispose();

        progress.Report(localizer["Setup_SavingProfile"]);
        var profile = new BackupProfile { Paths = paths, Excludes = excludes, RepositoryId = repositoryId, ScheduleTime = scheduleTime, Interval = interval };
        Directory.CreateDirectory(settings.Folder);
        await File.WriteAllTextAsync(Path.Combine(settings.Folder, ProfileFileName), JsonSerializer.Serialize(profile, Json.BackupProfile));
        settings.Update(s => s.IsConfigured = true);
    }
}
