/*
 * Carries a chosen repository strategy with optional repository and auth code identifiers.
 */
using GalvoTra.Shared.Models;

namespace GalvoTra.Client.WindowsApp.Services;

public sealed record RepositorySelectionResult(
    RepositoryStrategy Strategy,
    Guid? RepositoryId = null,
    Guid? AuthCodeId = null
);
