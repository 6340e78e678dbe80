/*
 * Pairs a repository GUID with a scope string, both of which callers must set at initialization.
 */
namespace GalvoTra.Client.WindowsApp.Json;

internal sealed class CreateAuthCodeRequest
{
    public required Guid RepositoryId { get; init; }
    public required string Scope { get; init; }
}
