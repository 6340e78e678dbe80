// Stand-in for the Manager API's database and the sign-in service's token signing: kept in memory.
using System.Buffers.Text;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace ManagerApi;

/// <summary>
/// The stand-in's repositories, auth codes and backup credentials, kept in memory and seeded from
/// seed-data.json; it also signs and checks the sign-in tokens, with a key made at each start.
/// </summary>
public sealed class ManagerStore
{
    private const string CodeAlphabet = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
    private readonly byte[] _key = RandomNumberGenerator.GetBytes(32);
    private readonly Lock _lock = new();
    private readonly List<Repository> _repositories =
        JsonSerializer.Deserialize<List<Repository>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed-data.json")), JsonSerializerOptions.Web)!;
    private readonly Dictionary<Guid, AuthCode> _authCodes = [];

    /// <summary>The backup credentials handed out, in order.</summary>
    public List<Credential> Credentials { get; } = [];

    /// <summary>A copy of the repositories.</summary>
    public List<Repository> Repositories { get { lock (_lock) return [.. _repositories]; } }

    /// <summary>An auth code by id, or null.</summary>
    public AuthCode? FindAuthCode(Guid id) { lock (_lock) return _authCodes.GetValueOrDefault(id); }

    /// <summary>Issues an HMAC-SHA256 signed JWT with the user's email and preferred_username claims.</summary>
    public string IssueToken(string email, string userName)
    {
        var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        var unsigned = Base64Url.EncodeToString("""{"alg":"HS256","typ":"JWT"}"""u8) + "." + Base64Url.EncodeToString(
            JsonSerializer.SerializeToUtf8Bytes(new { sub = email, email, preferred_username = userName, iat = now }));
        return unsigned + "." + Sign(unsigned);
    }

    /// <summary>True when the token carries this store's signature.</summary>
    public bool IsValidToken(string token)
    {
        var dot = token.LastIndexOf('.');
        return dot > 0 && CryptographicOperations.FixedTimeEquals(
            Encoding.ASCII.GetBytes(Sign(token[..dot])), Encoding.ASCII.GetBytes(token[(dot + 1)..]));
    }

    private string Sign(string unsigned) => Base64Url.EncodeToString(HMACSHA256.HashData(_key, Encoding.ASCII.GetBytes(unsigned)));

    /// <summary>Adds an empty repository.</summary>
    public Repository AddRepository(string displayName)
    {
        var repository = new Repository { Id = Guid.NewGuid(), DisplayName = displayName, BackupStatus = new(0) };
        lock (_lock) _repositories.Add(repository);
        return repository;
    }

    /// <summary>Replaces a repository's excludes; returns the error, or null.</summary>
    public string? SetExcludes(Guid repositoryId, string[] patterns)
    {
        lock (_lock)
        {
            if (Find(repositoryId) is not { } repository) return "Unknown repository.";
            repository.Excludes = patterns;
            return null;
        }
    }

    /// <summary>
    /// Creates a random code for the repository and writes it to the console, where the user reads it
    /// instead of in an e-mail; returns the error, or null.
    /// </summary>
    public string? CreateAuthCode(Guid repositoryId, string scope, out AuthCode? code)
    {
        lock (_lock)
        {
            code = null;
            if (Find(repositoryId) is not { } repository) return "Unknown repository.";
            code = new AuthCode(Guid.NewGuid(), repositoryId, scope, RandomNumberGenerator.GetString(CodeAlphabet, 8));
            _authCodes.Add(code.Id, code);
            Console.WriteLine($"Auth code for \"{repository.DisplayName}\" ({scope}): {code.Code}");
            return null;
        }
    }

    /// <summary>Checks a typed code against the one sent; returns the error, or null.</summary>
    public string? ValidateAuthCode(Guid id, string code)
    {
        lock (_lock)
        {
            if (!_authCodes.TryGetValue(id, out var authCode)) return "Unknown auth code; request a new one.";
            if (!string.Equals(authCode.Code, code, StringComparison.OrdinalIgnoreCase)) return "The auth code is not correct.";
            authCode.Validated = true;
            return null;
        }
    }

    /// <summary>
    /// Hands out a backup credential for the repository; one that holds snapshots needs a validated
    /// auth code for it. Returns the error, or null.
    /// </summary>
    public string? AddCredential(Guid repositoryId, string role, string displayName, Guid? authCodeId, out Credential? credential)
    {
        lock (_lock)
        {
            credential = null;
            if (Find(repositoryId) is not { } repository) return "Unknown repository.";
            if (repository.BackupStatus.SnapshotsCount > 0
                && !(authCodeId is { } id && _authCodes.TryGetValue(id, out var code) && code.Validated && code.RepositoryId == repositoryId))
                return "This repository holds snapshots: validate an auth code for it first.";
            credential = new Credential(Guid.NewGuid(), repositoryId, role, displayName);
            Credentials.Add(credential);
            return null;
        }
    }

    private Repository? Find(Guid id) => _repositories.Find(r => r.Id == id);
}

/// <summary>A backup repository.</summary>
public sealed class Repository
{
    /// <summary>The repository's id.</summary>
    public Guid Id { get; init; }
    /// <summary>The name shown to the user.</summary>
    public string DisplayName { get; init; } = "";
    /// <summary>What the repository holds.</summary>
    public BackupStatus BackupStatus { get; init; } = new(0);
    /// <summary>The exclude patterns the client sent.</summary>
    public string[] Excludes { get; set; } = [];
}

/// <summary>What a repository holds.</summary>
public sealed record BackupStatus(int SnapshotsCount);

/// <summary>An auth code sent for a repository.</summary>
public sealed record AuthCode(Guid Id, Guid RepositoryId, string Scope, string Code)
{
    /// <summary>True once the user typed it correctly.</summary>
    public bool Validated { get; set; }
}

/// <summary>A backup credential handed to a client.</summary>
public sealed record Credential(Guid Id, Guid RepositoryId, string Role, string DisplayName);
