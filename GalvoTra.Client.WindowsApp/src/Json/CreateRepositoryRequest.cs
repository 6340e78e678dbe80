/*
 * Holds a single display name string that callers must set at initialization.
 */
namespace GalvoTra.Client.WindowsApp.Json;

internal sealed class CreateRepositoryRequest
{
    public required string DisplayName { get; init; }
}
