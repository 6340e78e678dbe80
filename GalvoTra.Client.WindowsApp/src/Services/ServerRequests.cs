using System.Net.Http.Json;
using System.Text.Json.Serialization.Metadata;

namespace GalvoTra.Client.WindowsApp.Services;

/// <summary>
/// Sends the client's requests to the Manager API and the sign-in service; a refusal or an
/// unreachable server becomes an exception whose message the pages show.
/// </summary>
internal static class ServerRequests
{
    /// <summary>
    /// Sends a request and returns the successful response; otherwise throws with the server's
    /// message (or the status), or with the server's address when it can't be reached.
    /// </summary>
    internal static async Task<HttpResponseMessage> SendCheckedAsync(this HttpClient http, HttpMethod method, string uri, HttpContent? content = null)
    {
        HttpResponseMessage response;
        try
        {
            response = await http.SendAsync(new HttpRequestMessage(method, uri) { Content = content });
        }
        catch (HttpRequestException ex)
        {
            throw new HttpRequestException($"{http.BaseAddress} can't be reached: {ex.Message}", ex);
        }
        if (response.IsSuccessStatusCode) return response;
        using (response)
        {
            var message = await response.Content.ReadAsStringAsync();
            throw new HttpRequestException(
                message.Length > 0 ? message : $"{http.BaseAddress} refused the request ({(int)response.StatusCode} {response.ReasonPhrase}).",
                null, response.StatusCode);
        }
    }

    /// <summary>Posts a JSON body serialized through the client's source-generated metadata.</summary>
    internal static Task<HttpResponseMessage> PostCheckedAsync<T>(this HttpClient http, string uri, T body, JsonTypeInfo<T> type) =>
        http.SendCheckedAsync(HttpMethod.Post, uri, JsonContent.Create(body, type));

    /// <summary>Reads the JSON body of a successful response.</summary>
    internal static async Task<T> ReadAsync<T>(this Task<HttpResponseMessage> send, JsonTypeInfo<T> type)
    {
        using var response = await send;
        return (await response.Content.ReadFromJsonAsync(type))!;
    }
}
