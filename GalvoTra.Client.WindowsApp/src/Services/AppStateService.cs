using System.Net.Http.Headers;

namespace GalvoTra.Client.WindowsApp.Services;

/// <summary>
/// The signed-in session with the Manager API (its address from the "ManagerApi:BaseAddress"
/// setting); its client carries the token of the last sign-in.
/// </summary>
public sealed class AppStateService(HttpClient http, AuthService auth)
{
    /// <summary>The Manager API client; after <see cref="StartAsync"/> its requests carry the token.</summary>
    internal HttpClient Api => http;

    /// <summary>
    /// Opens the session with the token of the last sign-in; throws with a readable message when
    /// the Manager API refuses it or can't be reached.
    /// </summary>
    public async Task StartAsync()
    {
        http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", auth.Token);
        (await http.SendCheckedAsync(HttpMethod.Get, "api/me")).Dispose();
    }
}
