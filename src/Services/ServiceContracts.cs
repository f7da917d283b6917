/*
 * Asynchronous contracts the app's screens use for jobs, Microsoft 365 accounts and data
 * discovery; every method takes an optional cancellation token.
 */
using Solrevo.Office365Backup.Models;

namespace Solrevo.Office365Backup.Services;

/// <summary>
/// Jobs are addressed by string id: CreateJobAsync returns a string, and the run and delete calls
/// take one.
/// </summary>
public interface IBackupJobService
{
    Task<IReadOnlyList<BackupJobSummary>> GetJobsAsync(CancellationToken cancellationToken = default);

    Task<string> CreateJobAsync(CreateBackupJobDraft draft, CancellationToken cancellationToken = default);

    Task RunJobAsync(string jobId, CancellationToken cancellationToken = default);

    Task DeleteJobAsync(string jobId, CancellationToken cancellationToken = default);
}

public interface IMicrosoft365AccountService
{
    Task<Microsoft365ConnectionResult> VerifyConnectionAsync(
        Microsoft365ConnectionRequest request,
        CancellationToken cancellationToken = default);

    Task<IReadOnlyList<Microsoft365TenantSummary>> GetConnectedTenantsAsync(CancellationToken cancellationToken = default);
}

/// <summary>
/// Both discovery calls take the tenant name as a string and return read-only lists of user or site
/// nodes.
/// </summary>
public interface IDataDiscoveryService
{
    Task<IReadOnlyList<Microsoft365UserDataNode>> GetMicrosoft365UsersAsync(
        string tenantName,
        CancellationToken cancellationToken = default);

    Task<IReadOnlyList<SharePointSiteDataNode>> GetSharePointSitesAsync(
        string tenantName,
        CancellationToken cancellationToken = default);
}
