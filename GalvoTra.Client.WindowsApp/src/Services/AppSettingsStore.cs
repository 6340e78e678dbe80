using System.Text.Json;
using GalvoTra.Client.WindowsApp.Json;

namespace GalvoTra.Client.WindowsApp.Services;

/// <summary>
/// The local settings file (settings.json beside update-prefs.json) holding <see cref="AppSettingsDto"/>.
/// </summary>
public sealed class AppSettingsStore
{
    private const string FileName = "settings.json";
    private readonly string _path;
    private readonly object _lock = new();
    private AppSettingsDto? _settings;

    /// <summary>
    /// Uses settings.json in the GalvoTra folder of the local application data.
    /// </summary>
    public AppSettingsStore()
    {
        var appData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        _path = Path.Combine(appData, "GalvoTra", FileName);
    }

    /// <summary>The folder that holds the client's local files.</summary>
    public string Folder => Path.GetDirectoryName(_path)!;

    /// <summary>
    /// The settings, read from the file once (every request reads the culture) and kept as
    /// <see cref="Update"/> writes them; a missing or unreadable file gives the defaults (not
    /// configured, no culture).
    /// </summary>
    internal AppSettingsDto Load()
    {
        lock (_lock)
            return _settings ??= Read();
    }

    private AppSettingsDto Read()
    {
        try
        {
            if (File.Exists(_path))
                return JsonSerializer.Deserialize(File.ReadAllText(_path), WindowsAppJsonContext.Default.AppSettingsDto) ?? new AppSettingsDto();
        }
        catch (JsonException)
        {
        }
        return new AppSettingsDto();
    }

    /// <summary>
    /// Applies a change to the stored settings and writes them back.
    /// </summary>
    internal void Update(Action<AppSettingsDto> change)
    {
        lock (_lock)
        {
            var settings = Load();
            change(settings);
            Directory.CreateDirectory(Folder);
            File.WriteAllText(_path, JsonSerializer.Serialize(settings, WindowsAppJsonContext.Default.AppSettingsDto));
        }
    }
}
