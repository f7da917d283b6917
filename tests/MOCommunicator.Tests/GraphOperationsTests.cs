/*
 * Runs MOCommunicator's Graph clients against the local GraphStub server, which is loaded from
 * tenant.json. It checks the data returned and the errors given for a wrong secret, a token that
 * was never issued, and unknown ids. StubFixture starts the server once for the test class. It
 * then points both the sign-in address and the Graph address at the server through two environment
 * variables before any test builds a client. Each test gets a token from TokkenHandler and
 * compares what the operation classes return with expected display strings.
 */
using GraphStub;
using Microsoft.AspNetCore.Builder;
using MOCommunicator;
using Xunit;

namespace MOCommunicator.Tests;

/// <summary>
/// Starts the Graph stand-in on a free loopback port and points MOCommunicator at it.
/// </summary>
public class StubFixture : IAsyncLifetime
{
    private WebApplication app;

    public async Task InitializeAsync()
    {
        // Port 0 lets the server pick a free port. app.Urls then gives the address it actually
        // bound, which is why the variables are set only after the server has started.
        app = await GraphServer.StartAsync(["--urls", "http://127.0.0.1:0"], Path.Combine(AppContext.BaseDirectory, "tenant.json"));
        // The same base URL serves both token requests and Graph calls, so both variables point at
        // one address.
        Environment.SetEnvironmentVariable("O365BACKUP_LOGIN_URL", app.Urls.First());
        Environment.SetEnvironmentVariable("O365BACKUP_GRAPH_URL", app.Urls.First());
    }

    /// <summary>
    /// Stops the server once the test class is finished.
    /// </summary>
    public Task DisposeAsync() => app.DisposeAsync().AsTask();
}

public class GraphOperationsTests : IClassFixture<StubFixture>
{
    private const string Tenant = "5b0f2a8e-6c1d-4e7a-9f3b-2d8c4a1e7f60";
    private const string Client = "c3a9e4d2-8b7f-4a6e-b1d5-9e2f7c3a8b14";

    /// <summary>
    /// The tenant, client and secret must be ones the server accepts. WrongSecretGivesNoToken shows
    /// that a changed secret is refused.
    /// </summary>
    private readonly TokkenHandler handler = new(Tenant, Client, "stub-secret-1");
    /// <summary>
    /// Out-parameter for every call. Each test starts with an empty string and checks that it stays
    /// empty or holds the server's error code.
    /// </summary>
    private string error = "";

    /// <summary>
    /// GetToken returns null on failure and writes the reason into error.
    /// </summary>
    private string Token() => handler.GetToken(ref error);

    [Fact]
    public void TokenGivesTheDefaultDomain()
    {
        var domain = new OtherOpearations().GetDomainName(Token(), ref error);
        Assert.Equal(("contoso.example", ""), (domain, error));
    }

    [Fact]
    public void WrongSecretGivesNoToken()
    {
        // With a wrong secret, no token is issued and the message carries the OAuth error code
        // invalid_client.
        Assert.Null(new TokkenHandler(Tenant, Client, "wrong").GetToken(ref error));
        Assert.Contains("invalid_client", error);
    }

    [Fact]
    public void TokenNeverIssuedIsRefused()
    {
        // A token string the server never issued is refused with InvalidAuthenticationToken, and
        // GetUsers gives null.
        Assert.Null(new UserOperations().GetUsers("made-up", ref error));
        Assert.Contains("InvalidAuthenticationToken", error);
    }

    [Fact]
    public void GetUsers() =>
        Assert.Equal(["u1 Adele Vance", "u2 Bruno Diaz"], new UserOperations().GetUsers(Token(), ref error).Select(u => $"{u.Id} {u.DisplayName}"));

    [Theory]
    [InlineData(null, "Inbox 2,Sent Items 0,Archive 0")]
    [InlineData("u1-inbox", "Projects 1,Invoices 0")]
    public void GetMailFolders(string folderId, string expected)
    {
        // A null folder id lists the top-level folders, while a folder id lists that folder's
        // children. Each folder is shown with its childFolderCount.
        var folders = new MailOperations(handler, null, null).GetMailFolders(ref error, "u1", folderId);
        Assert.Equal(expected, string.Join(",", folders.Select(f => $"{f.displayName} {f.childFolderCount}")));
    }

    [Fact]
    public void GetUserFolders()
    {
        Assert.Equal(["Calendar", "Holidays"], new calendraOpTruGraphAPI(handler, null, null).getCalenderFolder("u1", null, ref error).Select(c => c.DisplayName));
        Assert.Equal(["Contacts", "Suppliers"], new ContactOprations(handler, null, null).GetContactFolders(ref error, "u1").Select(c => c.displayName));
        // Task folders are shown with their id as well, to check that the ids come through.
        Assert.Equal(["u2-tasks Tasks"], new TaskOperations(null, handler).GetTaskFolders("u2", null, ref error).Select(t => $"{t.Id} {t.DisplayName}"));
        // None of the three calls may leave an error behind.
        Assert.Equal("", error);
    }

    [Theory]
    [InlineData(null, "Documents False,Photos False,Notes.txt True")]
    [InlineData("u1-documents", "Report.docx True,Old False")]
    public void GetOneDriveItems(string folderId, string expected)
    {
        // A null folder id gives the drive root, and isFile tells files apart from folders.
        var items = new OneDriveOperations(handler).GetItems(folderId, "u1", ref error);
        Assert.Equal(expected, string.Join(",", items.Select(i => $"{i.Name} {i.isFile}")));
    }

    [Fact]
    public async Task GetSitesDrivesAndItems()
    {
        var token = Token();
        var sites = new SitesOperations().GetSites(token, ref error);
        Assert.Equal(["s1 Finance Site https://contoso.sharepoint.example/sites/finance", "s2 Marketing Site https://contoso.sharepoint.example/sites/marketing"],
            sites.Select(s => $"{s.Id} {s.Name} {s.WebUrl}"));
        var drives = await new SitesOperations().GetDrivesAsync(token, "s1");
        Assert.Equal(["s1-documents Documents", "s1-reports Reports"], drives.Select(d => $"{d.driveId} {d.name}"));
        var root = await new SitesOperations().GetDriveRootFolderAsync(token, "s1", "s1-documents");
        Assert.Equal(["Budgets True", "Invoices True", "Readme.txt False"], root.Select(i => $"{i.Name} {i.IsFolder}"));
        // Asks for the items of folder s1-budgets in drive s1-documents of site s1. The last
        // argument is left empty.
        var items = await new SitesOperations().GetSharePointItemsAsync(token, "s1", "s1-documents", "s1-budgets", "");
        Assert.Equal(["s1-q1 False", "s1-drafts True"], items.Select(i => $"{i.Id} {i.IsFolder}"));
    }

    [Fact]
    public async Task UnknownIdsGiveErrors()
    {
        Assert.Null(new MailOperations(handler, null, null).GetMailFolders(ref error, "nobody"));
        Assert.Contains("itemNotFound", error);
        // Reset so the second check sees only its own error.
        error = "";
        Assert.Null(new OneDriveOperations(handler).GetItems("no-folder", "u1", ref error));
        Assert.Contains("itemNotFound", error);
        // The async SharePoint call reports an unknown site by throwing HttpRequestException, not
        // through an error string.
        await Assert.ThrowsAsync<HttpRequestException>(() => new SitesOperations().GetDrivesAsync(Token(), "no-site"));
    }
}
