/*
 * Holds a single code string that callers must set at initialization.
 */
namespace GalvoTra.Client.WindowsApp.Json;

internal sealed class ValidateAuthCodeRequest
{
    public required string Code { get; init; }
}
