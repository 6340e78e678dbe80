/*
 * Requires role and display name strings at initialization and leaves the auth code GUID optional,
 * so it defaults to null.
 */
namespace GalvoTra.Client.WindowsApp.Json;

internal sealed class CreateBackupCredentialRequest
{
    public required string Role { get; init; }
    public required string DisplayName { get; init; }
    public Guid? AuthCodeId { get; init; }
}
