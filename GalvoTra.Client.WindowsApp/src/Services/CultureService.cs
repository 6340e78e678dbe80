namespace GalvoTra.Client.WindowsApp.Services;

/// <summary>
/// The UI language, English or Italian, kept in the local settings file; the client's start applies
/// it to every request, so a change shows from the next page load.
/// </summary>
public sealed class CultureService(AppSettingsStore settings)
{
    /// <summary>The cultures the client offers; the first is the fallback.</summary>
    public static readonly string[] Supported = ["en", "it"];

    /// <summary>The stored culture, "en" or "it"; a missing or unknown one reads as "en".</summary>
    public string CurrentCulture => settings.Load().Culture is { } culture && Supported.Contains(culture) ? culture : Supported[0];

    /// <summary>Stores the culture for the next page load.</summary>
    public void SetCulture(string culture) => settings.Update(s => s.Culture = culture);
}
