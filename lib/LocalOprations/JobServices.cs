using CommonAPI;

namespace LocalOprations;

/// <summary>
/// All saved jobs, in Jobs.xml.
/// </summary>
public class XmlJobStorageService
{
    private const string FileName = "Jobs.xml";

    /// <summary>
    /// Replaces the stored job with the same id, or adds the job.
    /// </summary>
    public void SaveJob(Job job)
    {
        var jobs = GetJobs() ?? new List<Job>();
        jobs.RemoveAll(x => x.Id == job.Id);
        jobs.Add(job);
        XmlStore.Save(FileName, jobs);
    }

    /// <summary>
    /// Null when no job was ever stored.
    /// </summary>
    public List<Job> GetJobs() => XmlStore.Load<List<Job>>(FileName);

    public void Remove(string jobId)
    {
        var jobs = GetJobs();
        if (jobs != null && jobs.RemoveAll(x => x.Id == jobId) > 0)
            XmlStore.Save(FileName, jobs);
    }
}

/// <summary>
/// The account a job signs in with, so the backend can run it on its own.
/// </summary>
public class XmlJobCredentialStorageService
{
    public void SaveCredentials(string jobId, Credential credential) =>
        XmlStore.Save($"Credential_{jobId}.xml", credential);
}

/// <summary>
/// The users, sites and whole folders a job backs up in full.
/// </summary>
public class XmlUserMappingService
{
    public void Write(string jobId, List<Items> items) => XmlStore.Save($"UserMapping_{jobId}.xml", items);

    /// <summary>
    /// Null when the job has no mapping file. The backend writes each item's Status and Remark back
    /// into the same file.
    /// </summary>
    public List<Items> Read(string jobId) => XmlStore.Load<List<Items>>($"UserMapping_{jobId}.xml");
}

/// <summary>
/// The mailbox folders a selective job backs up.
/// </summary>
public class XmlUserSelectiveMapping
{
    public void Write(string jobId, List<Items> items) => XmlStore.Save($"SelectiveMapping_{jobId}.xml", items);
}

/// <summary>
/// The OneDrive and SharePoint folders and files a selective job backs up.
/// </summary>
public class XmlUserSelectiveforOneDrive
{
    public void Write(string jobId, List<Items> items) => XmlStore.Save($"SelectiveOneDrive_{jobId}.xml", items);
}

/// <summary>
/// The state the app asks of a job (run, pause, stop); the backend polls this file.
/// </summary>
public class XmlExecutionStatusService
{
    public void Update(string jobId, ExecutionStatus status) => XmlStore.Save($"ExecutionStatus_{jobId}.xml", status);
}

/// <summary>
/// Per-file progress of a running job, written by the backend.
/// </summary>
public class XmlFileProgressService
{
    /// <summary>
    /// Null when the backend has written no progress for the job.
    /// </summary>
    public List<FileProgressStatus> Read(string jobId) =>
        XmlStore.Load<List<FileProgressStatus>>($"FileProgress_{jobId}.xml");
}

/// <summary>
/// A count kept for the jobs overview; the wizard records each created job in it.
/// </summary>
public class JobsOverviewOperations
{
    public void SaveIntValue(int value) => XmlStore.Save("JobsOverview.xml", value);
}

/// <summary>
/// Handle on a backend's execution; the app only passes it along to the Graph operations.
/// </summary>
public class CExecutionHandlerForBackend
{
}
