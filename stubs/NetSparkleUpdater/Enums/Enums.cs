// Stand-in for the NetSparkleUpdater library's enums (the library is not served here): only the
// members the client uses.
namespace NetSparkleUpdater.Enums;

/// <summary>
/// How strictly signatures are required.
/// </summary>
public enum SecurityMode
{
    /// <summary>Every appcast and download must carry a valid signature.</summary>
    Strict,
}

/// <summary>
/// The outcome of an update check.
/// </summary>
public enum UpdateStatus
{
    /// <summary>The feed offers a version newer than the running one.</summary>
    UpdateAvailable,

    /// <summary>The feed offers nothing newer than the running version.</summary>
    UpdateNotAvailable,
}
