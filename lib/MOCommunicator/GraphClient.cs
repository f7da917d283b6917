using System.Net.Http.Headers;
using System.Text.Json;
using CommonAPI;

namespace MOCommunicator;

/// <summary>
/// Requests to Microsoft Graph v1.0 and its sign-in. The base addresses are read from the
/// environment at each call, so a run or a test can point them at a stand-in.
/// </summary>
internal static class GraphClient
{
    private static readonly HttpClient http = new();
    private static readonly JsonSerializerOptions options = new(JsonSerializerDefaults.Web);

    public static string LoginUrl => Setting("O365BACKUP_LOGIN_URL", "https://login.microsoftonline.com");

    public static string GraphUrl => Setting("O365BACKUP_GRAPH_URL", "https://graph.microsoft.com");

    private static string Setting(string name, string fallback)
    {
        var value = Environment.GetEnvironmentVariable(name);
        return (string.IsNullOrEmpty(value) ? fallback : value).TrimEnd('/');
    }

    /// <summary>
    /// Sends the request and returns the JSON answer; a refusal throws with the service's own error text.
    /// </summary>
    public static async Task<JsonDocument> SendAsync(HttpRequestMessage request)
    {
        using (request)
        using (var response = await http.SendAsync(request).ConfigureAwait(false))
        {
            var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
                throw new HttpRequestException(ErrorText(body) ?? $"{(int)response.StatusCode} {response.ReasonPhrase}", null, response.StatusCode);
            return JsonDocument.Parse(body);
        }
    }

    /// <summary>
    /// Reads every page of a listing (path below /v1.0/), following @odata.nextLink.
    /// </summary>
    public static async Task<List<T>> ListAsync<T>(string token, string path)
    {
        var items = new List<T>();
        string url = $"{GraphUrl}/v1.0/{path}";
        while (url != null)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            using var page = await SendAsync(request).ConfigureAwait(false);
            items.AddRange(page.RootElement.GetProperty("value").Deserialize<List<T>>(options));
            url = page.RootElement.TryGetProperty("@odata.nextLink", out var next) ? next.GetString() : null;
        }
        return items;
    }

    /// <summary>
    /// Reads a listing for a caller that takes failures as error text: null and the text on failure.
    /// </summary>
    public static List<T> List<T>(string token, string path, ref string error, LogGenerator logger = null)
    {
        try
        {
            return ListAsync<T>(token, path).GetAwaiter().GetResult();
        }
        catch (Exception ex)
        {
            error = ex.Message;
            logger?.WriteLog($"GET {path} failed: {ex.Message}");
            return null;
        }
    }

    /// <summary>
    /// As above, with a token got first from the handler.
    /// </summary>
    public static List<T> List<T>(TokkenHandler tokenHandler, string path, ref string error, LogGenerator logger)
    {
        string tokenError = null;
        var token = tokenHandler.GetToken(ref tokenError);
        if (string.IsNullOrEmpty(token))
        {
            error = tokenError;
            return null;
        }
        return List<T>(token, path, ref error, logger);
    }

    /// <summary>
    /// The message of Graph's {"error":{"code","message"}} or the sign-in's {"error","error_description"}.
    /// </summary>
    private static string ErrorText(string body)
    {
        try
        {
            var root = JsonDocument.Parse(body).RootElement;
            var error = root.GetProperty("error");
            return error.ValueKind == JsonValueKind.Object
                ? $"{error.GetProperty("code").GetString()}: {error.GetProperty("message").GetString()}"
                : $"{error.GetString()}: {root.GetProperty("error_description").GetString()}";
        }
        catch (Exception)
        {
            return null;
        }
    }
}
