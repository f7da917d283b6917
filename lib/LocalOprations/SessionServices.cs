using CommonAPI;

namespace LocalOprations;

/// <summary>
/// One run of a job, written by the backend. Times are UTC.
/// </summary>
public class SessionInfo
{
    public string SessionId { get; set; }
    public string Status { get; set; }
    public DateTime StartTime { get; set; }
    public DateTime? EndTime { get; set; }
}

/// <summary>
/// One file a session handled: its last progress, written by the backend.
/// </summary>
public class MigrationHistory : FileProgressStatus
{
    public string JobId { get; set; }
    public string UserId { get; set; }
    public string Remark { get; set; }
}

/// <summary>
/// The sessions of one job, in Sessions_{jobId}.xml.
/// </summary>
public class XmlSessionService
{
    private readonly string jobId;

    public XmlSessionService(string jobId)
    {
        this.jobId = jobId;
    }

    /// <summary>
    /// Null when the job never ran.
    /// </summary>
    public List<SessionInfo> GetAllSessions() => XmlStore.Load<List<SessionInfo>>($"Sessions_{jobId}.xml");
}

/// <summary>
/// The files one session backed up of one kind of data, in History_{jobId}_{sessionId}_{type}.xml.
/// </summary>
public class MigrationHistoryService
{
    private readonly string fileName;
    private readonly string userId;

    public MigrationHistoryService(string jobId, string sessionId, TypeEnum type, string userId)
    {
        fileName = $"History_{jobId}_{sessionId}_{type}.xml";
        this.userId = userId;
    }

    /// <summary>
    /// Empty when the session wrote no history. An empty user id gives every user's files.
    /// </summary>
    public List<MigrationHistory> GetAll()
    {
        var all = XmlStore.Load<List<MigrationHistory>>(fileName) ?? new List<MigrationHistory>();
        return string.IsNullOrEmpty(userId) ? all : all.Where(x => x.UserId == userId).ToList();
    }
}
