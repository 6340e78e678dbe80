namespace GalvoTra.Client.WindowsClient;

/// <summary>
/// Values the client is built with.
/// </summary>
public static class GalvoTraClientConstants
{
    /// <summary>
    /// The appcast feed the updater reads, from the "Updates:AppCastUrl" setting; empty or missing
    /// means a development build with updates off.
    /// </summary>
    public static string? AppCastUrl { get; set; }
}
