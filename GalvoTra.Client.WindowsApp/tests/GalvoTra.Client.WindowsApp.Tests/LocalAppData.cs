namespace GalvoTra.Client.WindowsApp.Tests;

/// <summary>
/// Points the client's local files (settings.json, update-prefs.json) at a fresh temporary folder,
/// shared by the tests that read or write them, which therefore run one at a time.
/// </summary>
public sealed class LocalAppData : IDisposable
{
    public const string Collection = "local app data";

    private readonly string _root = Path.Combine(Path.GetTempPath(), "galvotra-tests-" + Guid.NewGuid().ToString("N"));

    public LocalAppData()
    {
        Directory.CreateDirectory(_root);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", _root);
    }

    /// <summary>The client's folder under the temporary root.</summary>
    public string Folder => Path.Combine(_root, "GalvoTra");

    /// <summary>Deletes the client's files, as on a first run.</summary>
    public void Reset()
    {
        if (Directory.Exists(Folder))
            Directory.Delete(Folder, recursive: true);
    }

    public void Dispose()
    {
        if (Directory.Exists(_root))
            Directory.Delete(_root, recursive: true);
    }
}

[CollectionDefinition(LocalAppData.Collection)]
public sealed class LocalAppDataCollection : ICollectionFixture<LocalAppData>;
