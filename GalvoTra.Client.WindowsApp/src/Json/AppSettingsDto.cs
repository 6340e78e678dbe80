/*
 * Holds a settable configured flag and an optional culture string, which defaults to null.
 */
namespace GalvoTra.Client.WindowsApp.Json;

internal sealed class AppSettingsDto
{
    public bool IsConfigured { get; set; }
    public string? Culture { get; set; }
}
