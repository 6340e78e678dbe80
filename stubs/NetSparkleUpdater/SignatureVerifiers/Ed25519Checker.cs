// Stand-in for the NetSparkleUpdater library's Ed25519 signature checker: signature checking is
// not reproduced; the checker only keeps its arguments.
using NetSparkleUpdater.Enums;
using NetSparkleUpdater.Interfaces;

namespace NetSparkleUpdater.SignatureVerifiers;

/// <summary>
/// Keeps the Ed25519 key settings it is given; verifies nothing.
/// </summary>
public sealed class Ed25519Checker(SecurityMode mode, string? publicKey, string? publicKeyFile, bool generateIfMissing, int securityLimit) : ISignatureVerifier
{
    /// <inheritdoc />
    public SecurityMode SecurityMode { get; } = mode;

    /// <summary>The base64 public key.</summary>
    public string? PublicKey { get; } = publicKey;

    /// <summary>The file the public key would be read from.</summary>
    public string? PublicKeyFile { get; } = publicKeyFile;

    /// <summary>Whether a missing key file would be generated.</summary>
    public bool GenerateIfMissing { get; } = generateIfMissing;

    /// <summary>The size limit, in bytes, of what is checked.</summary>
    public int SecurityLimit { get; } = securityLimit;
}
