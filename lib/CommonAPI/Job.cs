namespace CommonAPI;

/// <summary>
/// A backup job as the wizard builds it and the backend reads it from its XML file.
/// </summary>
public class Job
{
    public string Id { get; set; }
    public string Name { get; set; }

    /// <summary>
    /// Last state the backend wrote for the job, such as "Running", "Completed" or "Failed".
    /// </summary>
    public string ScheduleStatus { get; set; }

    public string DestinationPath { get; set; }
    public Credential SourceCredential { get; set; }

    public List<Items> MailBoxUsersList { get; set; }
    public List<Items> OneDriveUsersList { get; set; }
    public List<Items> SitesList { get; set; }

    public bool isMailBoxSelected { get; set; }
    public bool isOneDriveSelected { get; set; }
    public bool isDriveSelected { get; set; }
    public bool isSitesSelected { get; set; }

    public bool MailselectiveBackup { get; set; }
    public bool OneDriveBackupBool { get; set; }
    public bool SharePointBool { get; set; }

    /// <summary>
    /// SharePoint files keep their folder hierarchy in the backup when set.
    /// </summary>
    public bool Hir { get; set; } = true;

    public bool incrementalMigration { get; set; }
    public bool incrementalOndrive { get; set; }
    public bool incrementalSharePoint { get; set; }

    /// <summary>
    /// "dd-MM-yyyy to dd-MM-yyyy", or null when the service is off.
    /// </summary>
    public string dateFilterMail { get; set; }
    public string dateFilterOneDrive { get; set; }
    public string dateFilterSharepoint { get; set; }
}

/// <summary>
/// An app registration of a tenant: the client-credentials sign-in and the tenant's domain.
/// </summary>
public class Credential
{
    public string TenantId { get; set; }
    public string ClientId { get; set; }
    public string ClientSecret { get; set; }
    public string Domain { get; set; }
}

/// <summary>
/// One selected user, site, folder or file of a job. Id is the user or site id; the other ids
/// narrow it down.
/// </summary>
public class Items
{
    public string Id { get; set; }
    public string Name { get; set; }
    public bool isSelected { get; set; }

    /// <summary>
    /// "User", "Folder" or "File" while selecting; a TypeEnum name once the job is saved.
    /// </summary>
    public string Type { get; set; }

    public Type ExchangeType { get; set; }
    public bool IsFile { get; set; }
    public string driveId { get; set; }
    public string folderId { get; set; }
    public string fileId { get; set; }

    /// <summary>
    /// Graph path of the selection; null backs up the whole user or site.
    /// </summary>
    public string Paths { get; set; }
    public string folderPaths { get; set; }
    public string parentPath { get; set; }

    public StatusEnum Status { get; set; }
    public string Remark { get; set; }
}

/// <summary>
/// The state the app asks a running job to take; the backend polls it.
/// </summary>
public class ExecutionStatus
{
    public string JobId { get; set; }
    public StatusEnum Status { get; set; }
}

/// <summary>
/// Progress of one file of a running job. Sizes are byte counts written as text.
/// </summary>
public class FileProgressStatus
{
    public string FileId { get; set; }
    public string FileName { get; set; }
    public string SourcePath { get; set; }
    public string DestinationPath { get; set; }
    public string FileSize { get; set; }
    public string UploadedBytes { get; set; }
    public string Status { get; set; }
}
