using System.Text.Json;

namespace GalvoTra.Client.WindowsApp.Services;

/// <summary>
/// Signs the user in with the sign-in service (its address from the "ManagerApi:SignInAddress" setting) and
/// keeps the token it issues for the Manager API session.
/// </summary>
public sealed class AuthService(HttpClient http)
{
    /// <summary>The JWT of the last sign-in; null before it.</summary>
    public string? Token { get; private set; }

    /// <summary>
    /// Signs the user in and returns the JWT the sign-in service issues (with email or
    /// preferred_username claims); throws when the service refuses or can't be reached.
    /// </summary>
    public async Task<string> LoginAsync()
    {
        using var response = await http.SendCheckedAsync(HttpMethod.Post, "token");
        using var body = await JsonDocument.ParseAsync(await response.Content.ReadAsStreamAsync());
        return Token = body.RootElement.GetProperty("access_token").GetString()!;
    }
}
