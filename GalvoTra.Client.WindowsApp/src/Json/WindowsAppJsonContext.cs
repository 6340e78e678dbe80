using System.Text.Json.Serialization;
using GalvoTra.Client.WindowsApp.Services;

namespace GalvoTra.Client.WindowsApp.Json;

/// <summary>
/// Source-generated JSON metadata for the client's local files and the Manager API request bodies.
/// </summary>
[JsonSourceGenerationOptions(PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase, WriteIndented = true)]
[JsonSerializable(typeof(UpdatePreferences))]
[JsonSerializable(typeof(AppSettingsDto))]
[JsonSerializable(typeof(CreateRepositoryRequest))]
[JsonSerializable(typeof(AddExcludesRequest))]
[JsonSerializable(typeof(CreateAuthCodeRequest))]
[JsonSerializable(typeof(ValidateAuthCodeRequest))]
[JsonSerializable(typeof(CreateBackupCredentialRequest))]
[JsonSerializable(typeof(RepositoryDto))]
[JsonSerializable(typeof(List<RepositoryDto>))]
[JsonSerializable(typeof(AuthCodeDto))]
[JsonSerializable(typeof(BackupProfile))]
internal partial class WindowsAppJsonContext : JsonSerializerContext;
