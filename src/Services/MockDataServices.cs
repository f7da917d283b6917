/*
 * Answers Microsoft 365 account and data-discovery requests with fixed, in-code results instead of
 * contacting a tenant. Each method returns an already completed task and reads none of its
 * arguments, cancellation token included, so awaiting callers never see a cancellation or failure
 * from here. Discovery builds its user and site trees from three private helpers, which construct
 * fresh node lists on each call, so no two entries share a list.
 */
using Solrevo.Office365Backup.Models;

namespace Solrevo.Office365Backup.Services;

public sealed class MockMicrosoft365AccountService : IMicrosoft365AccountService
{
    /// <summary>
    /// Reports a verified connection with the same tenant and counts whatever the request contains.
    /// </summary>
    public Task<Microsoft365ConnectionResult> VerifyConnectionAsync(
        Microsoft365ConnectionRequest request,
        CancellationToken cancellationToken = default)
    {
        // Users, mailboxes and OneDrive accounts are all 248 here; callers should not infer that
        // these counts are related.
        var result = new Microsoft365ConnectionResult(
            IsVerified: true,
            TenantName: "contoso.onmicrosoft.com",
            UsersFound: 248,
            Mailboxes: 248,
            OneDriveAccounts: 248,
            SharePointSites: 34);

        return Task.FromResult(result);
    }

    public Task<IReadOnlyList<Microsoft365TenantSummary>> GetConnectedTenantsAsync(CancellationToken cancellationToken = default)
    {
        // The sixth values come from DateTime.Now at call time, which is local time rather than
        // UTC. They therefore sit 15 minutes and one day before each call and change between
        // calls.
        var tenants = new[]
        {
            new Microsoft365TenantSummary("contoso.onmicrosoft.com", 248, 248, 248, 34, DateTime.Now.AddMinutes(-15)),
            new Microsoft365TenantSummary("fabrikam.onmicrosoft.com", 112, 112, 112, 18, DateTime.Now.AddDays(-1))
        };

        // The explicit type argument is needed because the array would otherwise make the task
        // Task<Microsoft365TenantSummary[]>, which does not convert to the declared return type.
        return Task.FromResult<IReadOnlyList<Microsoft365TenantSummary>>(tenants);
    }
}

public sealed class MockDataDiscoveryService : IDataDiscoveryService
{
    /// <summary>
    /// Returns the same two user entries for any tenantName, and each one gets its own newly built
    /// mailbox and OneDrive trees.
    /// </summary>
    public Task<IReadOnlyList<Microsoft365UserDataNode>> GetMicrosoft365UsersAsync(
        string tenantName,
        CancellationToken cancellationToken = default)
    {
        // Declaring the variable as IReadOnlyList gives the collection expression a target type
        // and lets Task.FromResult infer the interface type the method returns.
        IReadOnlyList<Microsoft365UserDataNode> users =
        [
            new Microsoft365UserDataNode(
                "user-john",
                "John Doe",
                "john.doe@contoso.com",
                SampleMailbox(),
                SampleOneDrive()),
            new Microsoft365UserDataNode(
                "group-finance",
                "Finance Team",
                "finance@contoso.com",
                SampleMailbox(),
                SampleOneDrive())
        ];

        return Task.FromResult(users);
    }

    /// <summary>
    /// Returns the same two site entries for any tenantName, each with its own copy of the library
    /// tree.
    /// </summary>
    public Task<IReadOnlyList<SharePointSiteDataNode>> GetSharePointSitesAsync(
        string tenantName,
        CancellationToken cancellationToken = default)
    {
        IReadOnlyList<SharePointSiteDataNode> sites =
        [
            new SharePointSiteDataNode(
                "site-marketing",
                "Marketing Site",
                "https://contoso.sharepoint.com/sites/marketing",
                SampleSharePointLibraries()),
            new SharePointSiteDataNode(
                "site-finance",
                "Finance Site",
                "https://contoso.sharepoint.com/sites/finance",
                SampleSharePointLibraries())
        ];

        return Task.FromResult(sites);
    }

    /// <summary>
    /// Mailbox tree of five nodes: three top-level folders, the first holding two more. Leaves
    /// carry an empty child list, so a recursive walk stops without a null check.
    /// </summary>
    private static IReadOnlyList<BackupDataNode> SampleMailbox()
        =>
        [

            new BackupDataNode(
                                            "mail-inbox",
                                            "Inbox",
                                            "MailboxFolder",
                                            [
                                                new BackupDataNode("mail-reports", "Reports", "MailboxFolder", []),
                                                new BackupDataNode("mail-invoices", "Invoices", "MailboxFolder", [])
                                            ]),
                        new BackupDataNode("mail-sent", "Sent Items", "MailboxFolder", []),
                        new BackupDataNode("mail-archive", "Archive", "MailboxFolder", [])
        ];

    /// <summary>
    /// OneDrive tree of four nodes: two top-level folders, the first holding two more.
    /// </summary>
    private static IReadOnlyList<BackupDataNode> SampleOneDrive()
        =>
        [

            new BackupDataNode(
                                            "od-docs",
                                            "Documents",
                                            "OneDriveFolder",
                                            [
                                                new BackupDataNode("od-finance", "Finance", "OneDriveFolder", []),
                                                new BackupDataNode("od-budget", "Budget", "OneDriveFolder", [])
                                            ]),
                        new BackupDataNode("od-desktop", "Desktop", "OneDriveFolder", [])
        ];

    /// <summary>
    /// Two libraries holding three folders in all. Unlike in the mailbox and OneDrive trees, child
    /// nodes here take a different third argument from their parents.
    /// </summary>
    private static IReadOnlyList<BackupDataNode> SampleSharePointLibraries()
        =>
        [

            new BackupDataNode(
                                            "sp-docs",
                                            "Documents",
                                            "DocumentLibrary",
                                            [
                                                new BackupDataNode("sp-assets", "Campaign Assets", "Folder", []),
                                                new BackupDataNode("sp-guidelines", "Brand Guidelines", "Folder", [])
                                            ]),
                        new BackupDataNode(
                                            "sp-shared",
                                            "Shared Files",
                                            "DocumentLibrary",
                                            [new BackupDataNode("sp-templates", "Templates", "Folder", [])])
        ];
}
