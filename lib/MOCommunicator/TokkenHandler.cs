/*
 * Fetches a fresh app-only Graph token on each call, with no caching, by posting the client id and
 * secret to the tenant's sign-in endpoint and blocking on the answer. Failures come back as error
 * text and a log line, not exceptions.
 */
using CommonAPI;

namespace MOCommunicator;

/// <summary>
/// Gets app-only access tokens for Microsoft Graph (OAuth 2.0 client credentials).
/// </summary>
public class TokkenHandler
{
    private readonly string tenantId;
    private readonly string clientId;
    private readonly string clientSecret;
    private readonly LogGenerator logger;

    public TokkenHandler(string tenantId, string clientId, string clientSecret, LogGenerator logger = null)
    {
        this.tenantId = tenantId;
        this.clientId = clientId;
        this.clientSecret = clientSecret;
        this.logger = logger;
    }

    /// <summary>
    /// Returns a new token, or null with the sign-in's reason in error.
    /// </summary>
    public string GetToken(ref string error)
    {
        try
        {
            // The scope is the Graph base address plus /.default, asking for the application
            // permissions granted to the app.
            var form = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["client_id"] = clientId,
                ["client_secret"] = clientSecret,
                ["scope"] = GraphClient.GraphUrl + "/.default",
                ["grant_type"] = "client_credentials"
            });
            var request = new HttpRequestMessage(HttpMethod.Post, $"{GraphClient.LoginUrl}/{tenantId}/oauth2/v2.0/token") { Content = form };
            using var answer = GraphClient.SendAsync(request).GetAwaiter().GetResult();
            // An answer without access_token throws here and is reported like a refused sign-in.
            return answer.RootElement.GetProperty("access_token").GetString();
        }
        catch (Exception ex)
        {
            error = ex.Message;
            logger?.WriteLog("Token request failed: " + ex.Message);
            return null;
        }
    }
}
