/*
 * Holds an array of pattern strings that callers must set at initialization.
 */
namespace GalvoTra.Client.WindowsApp.Json;

internal sealed class AddExcludesRequest
{
    public required string[] Patterns { get; init; }
}
