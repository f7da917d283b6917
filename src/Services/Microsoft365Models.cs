/*
 * Defines immutable records for Microsoft 365 connection checks, tenant summaries, backup run
 * reports and activity log entries, plus an in-memory job service. The service keeps one list
 * seeded with five jobs: reads return that list, creation adds to its front and deletion removes
 * by id, so all callers share one changing state.
 */
namespace Solrevo.Office365Backup.Services;

public sealed record Microsoft365ConnectionRequest(string TenantId, string ClientId, string ClientSecret);

public sealed record Microsoft365ConnectionResult(
    bool IsVerified,
    string TenantName,
    int UsersFound,
    int Mailboxes,
    int OneDriveAccounts,
    int SharePointSites,
    string? ErrorMessage = null);

public sealed record Microsoft365TenantSummary(
    string TenantName,
    int Users,
    int Mailboxes,
    int OneDriveAccounts,
    int SharePointSites,
    DateTime LastSync);

public sealed record BackupRunReport(
    string JobId,
    string JobName,
    string Source,
    DateTime StartedAt,
    TimeSpan Duration,
    int ItemsProcessed,
    string DataSize,
    string Status);

public sealed record BackupActivityLog(
    DateTime Timestamp,
    string Level,
    string Message);

public sealed class MockBackupJobService : IBackupJobService
{
    private readonly List<BackupJobSummary> jobs =
    [
        new("job-finance", "Finance Mailbox Backup", "Mailbox", "Selective", "Incremental", @"D:\Backup\", "Completed"),
        new("job-sales", "Sales OneDrive Backup", "OneDrive", "Complete", "Full", @"D:\Backup\Sales\", "Running"),
        new("job-hr", "HR SharePoint Backup", "SharePoint", "Selective", "Incremental", @"E:\O365Backup\HR\", "Failed"),
        new("job-exec", "Executive Backup", "Mailbox + OneDrive", "Complete", "Full", @"D:\ExecBackup\", "Paused"),
        new("job-legal", "Legal Archive Backup", "Mailbox", "Complete", "Full", @"F:\Legal\", "Not Started")
    ];

    public Task<IReadOnlyList<BackupJobSummary>> GetJobsAsync(CancellationToken cancellationToken = default)
    {
        // Returns the live list rather than a copy, so later creates and deletes show through a
        // reference already handed out.
        return Task.FromResult<IReadOnlyList<BackupJobSummary>>(jobs);
    }

    public Task<string> CreateJobAsync(Solrevo.Office365Backup.Models.CreateBackupJobDraft draft, CancellationToken cancellationToken = default)
    {
        // The "N" format gives 32 hex digits without hyphens, so ids are "job-" followed by 32
        // characters.
        string jobId = "job-" + Guid.NewGuid().ToString("N");
        // Index 0 places the new job first in later reads; it always starts as "Not Started".
        jobs.Insert(0, new BackupJobSummary(
            jobId,
            draft.JobName,
            draft.BackupSource,
            draft.BackupType,
            draft.BackupMethod,
            draft.BackupDestinationPath,
            "Not Started"));
        return Task.FromResult(jobId);
    }

    public Task RunJobAsync(string jobId, CancellationToken cancellationToken = default)
    {
        // Completes at once without changing the job or its status.
        return Task.CompletedTask;
    }

    public Task DeleteJobAsync(string jobId, CancellationToken cancellationToken = default)
    {
        // Removes every entry with a matching id; an unknown id leaves the list unchanged.
        jobs.RemoveAll(job => job.Id == jobId);
        return Task.CompletedTask;
    }
}
