// STAND-IN for Microsoft Graph and its sign-in, which cannot be had here. Start it with
// --urls http://127.0.0.1:5080 and point O365BACKUP_LOGIN_URL and O365BACKUP_GRAPH_URL at it.
var app = await GraphStub.GraphServer.StartAsync(args, Path.Combine(AppContext.BaseDirectory, "tenant.json"));
await app.WaitForShutdownAsync();
