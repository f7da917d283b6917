// STAND-IN for Microsoft Graph v1.0 and its sign-in (the OAuth 2.0 client-credentials token
// endpoint), which cannot be had here. It answers the requests that MOCommunicator makes, in
// Graph's JSON shapes, from one tenant kept in a data file.
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GraphStub;

/// <summary>
/// Builds and starts the stand-in server.
/// </summary>
public static class GraphServer
{
    /// <summary>
    /// Listings longer than this come in pages linked by @odata.nextLink.
    /// </summary>
    private const int PageSize = 2;

    /// <summary>
    /// Starts the server on the tenant in dataFile, listening where args' --urls says;
    /// the returned app's Urls hold the bound addresses.
    /// </summary>
    public static async Task<WebApplication> StartAsync(string[] args, string dataFile)
    {
        var tenant = JsonNode.Parse(File.ReadAllText(dataFile), null, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip });
        var tokens = new ConcurrentDictionary<string, bool>();
        var app = WebApplication.CreateBuilder(args).Build();

        app.MapPost("/{tenantId}/oauth2/v2.0/token", async (string tenantId, HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            if (tenantId != (string)tenant["tenantId"])
                return Refuse(400, "invalid_request", $"Tenant '{tenantId}' not found.");
            if (form["grant_type"] != "client_credentials" || form["client_id"] != (string)tenant["clientId"] || form["client_secret"] != (string)tenant["clientSecret"])
                return Refuse(401, "invalid_client", "Invalid client id or client secret.");
            var token = Guid.NewGuid().ToString("N");
            tokens[token] = true;
            return Results.Json(new { token_type = "Bearer", expires_in = 3599, access_token = token });
        });

        // Every Graph call needs a token issued above.
        app.Use(async (context, next) =>
        {
            var auth = context.Request.Headers.Authorization.ToString();
            if (context.Request.Path.StartsWithSegments("/v1.0") && !(auth.StartsWith("Bearer ") && tokens.ContainsKey(auth[7..])))
                await Error(401, "InvalidAuthenticationToken", "Access token is empty or not valid.").ExecuteAsync(context);
            else
                await next();
        });

        JsonNode User(string id) => tenant["users"].AsArray().FirstOrDefault(u => (string)u["id"] == id);
        JsonNode Drive(string id) => tenant["sites"].AsArray().SelectMany(s => s["drives"].AsArray()).FirstOrDefault(d => (string)d["id"] == id);

        var graph = app.MapGroup("/v1.0");
        graph.MapGet("/organization", (HttpContext c) => Page(c, [new JsonObject
        {
            ["id"] = tenant["tenantId"].DeepClone(),
            ["displayName"] = tenant["displayName"].DeepClone(),
            ["verifiedDomains"] = tenant["verifiedDomains"].DeepClone()
        }]));
        graph.MapGet("/users", (HttpContext c) => List(c, tenant, "users", Plain));
        graph.MapGet("/users/{id}/mailFolders", (HttpContext c, string id) => List(c, User(id), "mailFolders", MailFolder));
        graph.MapGet("/users/{id}/mailFolders/{folderId}/childFolders", (HttpContext c, string id, string folderId) =>
            List(c, Find(User(id)?["mailFolders"], folderId, "childFolders"), "childFolders", MailFolder));
        graph.MapGet("/users/{id}/calendars", (HttpContext c, string id) => List(c, User(id), "calendars", Plain));
        graph.MapGet("/users/{id}/contactFolders", (HttpContext c, string id) => List(c, User(id), "contactFolders", Plain));
        graph.MapGet("/users/{id}/todo/lists", (HttpContext c, string id) => List(c, User(id), "todoLists", Plain));
        graph.MapGet("/users/{id}/drive/root/children", (HttpContext c, string id) => List(c, User(id), "drive", DriveItem));
        graph.MapGet("/users/{id}/drive/items/{itemId}/children", (HttpContext c, string id, string itemId) =>
            List(c, Find(User(id)?["drive"], itemId, "children"), "children", DriveItem));
        graph.MapGet("/sites", (HttpContext c) => List(c, tenant, "sites", Plain));
        graph.MapGet("/sites/{id}/drives", (HttpContext c, string id) =>
            List(c, tenant["sites"].AsArray().FirstOrDefault(s => (string)s["id"] == id), "drives", Plain));
        graph.MapGet("/drives/{driveId}/root/children", (HttpContext c, string driveId) => List(c, Drive(driveId), "items", DriveItem));
        graph.MapGet("/drives/{driveId}/items/{itemId}/children", (HttpContext c, string driveId, string itemId) =>
            List(c, Find(Drive(driveId)?["items"], itemId, "children"), "children", DriveItem));

        await app.StartAsync();
        return app;
    }

    /// <summary>
    /// Answers the owner's list under key, each entry shaped by shape; 404 when there is no owner.
    /// </summary>
    private static IResult List(HttpContext context, JsonNode owner, string key, Func<JsonNode, JsonObject> shape) =>
        owner == null
            ? Error(404, "itemNotFound", "The requested resource does not exist.")
            : Page(context, (owner[key]?.AsArray() ?? []).Select(shape));

    /// <summary>
    /// One page of a listing: {"value":[...]} with @odata.nextLink when more follow.
    /// </summary>
    private static IResult Page(HttpContext context, IEnumerable<JsonObject> items)
    {
        var request = context.Request;
        int skip = int.TryParse(request.Query["$skiptoken"], out var s) ? s : 0;
        var all = items.ToList();
        var page = new JsonObject { ["value"] = new JsonArray(all.Skip(skip).Take(PageSize).ToArray<JsonNode>()) };
        if (skip + PageSize < all.Count)
            page["@odata.nextLink"] = $"{request.Scheme}://{request.Host}{request.Path}?$skiptoken={skip + PageSize}";
        return Results.Json(page);
    }

    /// <summary>
    /// The node with the id in list or, depth first, in the nested lists under key.
    /// </summary>
    private static JsonNode Find(JsonNode list, string id, string key)
    {
        foreach (var node in list?.AsArray() ?? [])
        {
            var hit = (string)node["id"] == id ? node : Find(node[key], id, key);
            if (hit != null)
                return hit;
        }
        return null;
    }

    /// <summary>
    /// A copy of the node's plain values, without its nested lists.
    /// </summary>
    private static JsonObject Plain(JsonNode node) =>
        new(node.AsObject().Where(p => p.Value is JsonValue).Select(p => KeyValuePair.Create(p.Key, p.Value.DeepClone())));

    private static JsonObject MailFolder(JsonNode node)
    {
        var folder = Plain(node);
        folder["childFolderCount"] = node["childFolders"]?.AsArray().Count ?? 0;
        return folder;
    }

    /// <summary>
    /// A driveItem: entries with children are folders, the others files.
    /// </summary>
    private static JsonObject DriveItem(JsonNode node)
    {
        var item = Plain(node);
        if (node["children"] is JsonArray children)
            item["folder"] = new JsonObject { ["childCount"] = children.Count };
        else
            item["file"] = new JsonObject();
        return item;
    }

    private static IResult Error(int status, string code, string message) =>
        Results.Json(new { error = new { code, message } }, statusCode: status);

    private static IResult Refuse(int status, string error, string description) =>
        Results.Json(new { error, error_description = description }, statusCode: status);
}
