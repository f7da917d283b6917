using CommonAPI;
using LocalOprations;

namespace MOCommunicator;

/// <summary>
/// Facts about the tenant itself.
/// </summary>
public class OtherOpearations
{
    /// <summary>
    /// The organization's default verified domain, or null with the reason in error.
    /// </summary>
    public string GetDomainName(string token, ref string error)
    {
        var organizations = GraphClient.List<Organization>(token, "organization", ref error);
        if (organizations == null)
            return null;
        var domain = organizations.SelectMany(o => o.VerifiedDomains).FirstOrDefault(d => d.IsDefault);
        if (domain == null)
            error = "The organization has no default domain.";
        return domain?.Name;
    }
}

/// <summary>
/// The tenant's users.
/// </summary>
public class UserOperations
{
    /// <summary>
    /// All users, or null with the reason in error.
    /// </summary>
    public List<GraphUser> GetUsers(string token, ref string error) =>
        GraphClient.List<GraphUser>(token, "users", ref error);
}

/// <summary>
/// A user's mail folders.
/// </summary>
public class MailOperations
{
    private readonly TokkenHandler tokenHandler;
    private readonly LogGenerator logger;

    public MailOperations(TokkenHandler tokenHandler, LogGenerator logger, CExecutionHandlerForBackend executionHandler)
    {
        this.tokenHandler = tokenHandler;
        this.logger = logger;
    }

    /// <summary>
    /// The top folders of the mailbox, or the child folders of folderId; null with the reason in error.
    /// </summary>
    public List<OutlookFolder> GetMailFolders(ref string error, string userId, string folderId = null)
    {
        var path = string.IsNullOrEmpty(folderId) ? $"users/{userId}/mailFolders" : $"users/{userId}/mailFolders/{folderId}/childFolders";
        return GraphClient.List<OutlookFolder>(tokenHandler, path, ref error, logger);
    }
}

/// <summary>
/// A user's calendars.
/// </summary>
public class calendraOpTruGraphAPI
{
    private readonly TokkenHandler tokenHandler;
    private readonly LogGenerator logger;

    public calendraOpTruGraphAPI(TokkenHandler tokenHandler, LogGenerator logger, CExecutionHandlerForBackend executionHandler)
    {
        this.tokenHandler = tokenHandler;
        this.logger = logger;
    }

    /// <summary>
    /// The user's calendars, or null with the reason in error; failures go to logger, else to the constructor's one.
    /// </summary>
    public List<GraphCalendar> getCalenderFolder(string userId, LogGenerator logger, ref string error) =>
        GraphClient.List<GraphCalendar>(tokenHandler, $"users/{userId}/calendars", ref error, logger ?? this.logger);
}

/// <summary>
/// A user's contact folders.
/// </summary>
public class ContactOprations
{
    private readonly TokkenHandler tokenHandler;
    private readonly LogGenerator logger;

    public ContactOprations(TokkenHandler tokenHandler, LogGenerator logger, CExecutionHandlerForBackend executionHandler)
    {
        this.tokenHandler = tokenHandler;
        this.logger = logger;
    }

    /// <summary>
    /// The user's contact folders, or null with the reason in error.
    /// </summary>
    public List<OutlookFolder> GetContactFolders(ref string error, string userId) =>
        GraphClient.List<OutlookFolder>(tokenHandler, $"users/{userId}/contactFolders", ref error, logger);
}

/// <summary>
/// A user's to-do lists.
/// </summary>
public class TaskOperations
{
    private readonly LogGenerator logger;
    private readonly TokkenHandler tokenHandler;

    public TaskOperations(LogGenerator logger, TokkenHandler tokenHandler)
    {
        this.logger = logger;
        this.tokenHandler = tokenHandler;
    }

    /// <summary>
    /// The user's to-do lists, or null with the reason in error; failures go to logger, else to the constructor's one.
    /// </summary>
    public List<TodoList> GetTaskFolders(string userId, LogGenerator logger, ref string error) =>
        GraphClient.List<TodoList>(tokenHandler, $"users/{userId}/todo/lists", ref error, logger ?? this.logger);
}

/// <summary>
/// A user's OneDrive.
/// </summary>
public class OneDriveOperations
{
    private readonly TokkenHandler tokenHandler;
    private readonly LogGenerator logger;

    public OneDriveOperations(TokkenHandler tokenHandler, LogGenerator logger = null, CExecutionHandlerForBackend executionHandler = null)
    {
        this.tokenHandler = tokenHandler;
        this.logger = logger;
    }

    /// <summary>
    /// The files and folders in folderId, or in the drive's root when it is null; null with the reason in error.
    /// </summary>
    public List<DriveItem> GetItems(string folderId, string userId, ref string error)
    {
        var path = string.IsNullOrEmpty(folderId) ? $"users/{userId}/drive/root/children" : $"users/{userId}/drive/items/{folderId}/children";
        return GraphClient.List<DriveItem>(tokenHandler, path, ref error, logger);
    }
}

/// <summary>
/// SharePoint sites and their document libraries. The async calls throw on failure.
/// </summary>
public class SitesOperations
{
    /// <summary>
    /// All sites of the tenant, or null with the reason in error.
    /// </summary>
    public List<SharePointSite> GetSites(string token, ref string error) =>
        GraphClient.List<SharePointSite>(token, "sites?search=*", ref error);

    public Task<List<SiteDrive>> GetDrivesAsync(string token, string siteId) =>
        GraphClient.ListAsync<SiteDrive>(token, $"sites/{siteId}/drives");

    /// <summary>
    /// The files and folders at the root of the drive (a drive id alone names it in Graph).
    /// </summary>
    public Task<List<DriveItem>> GetDriveRootFolderAsync(string token, string siteId, string driveId) =>
        GraphClient.ListAsync<DriveItem>(token, $"drives/{driveId}/root/children");

    /// <summary>
    /// The files and folders in folderId of the drive; driveItem is not used (callers pass "").
    /// </summary>
    public Task<List<DriveItem>> GetSharePointItemsAsync(string token, string siteId, string driveId, string folderId, string driveItem) =>
        GraphClient.ListAsync<DriveItem>(token, $"drives/{driveId}/items/{folderId}/children");
}
