/*
 * Tests the XML-backed storage classes of LocalOprations by writing through them and reading the
 * result back. Reads go through the same classes or straight through XmlSerializer. The
 * constructor deletes the three shared files, so every test starts with no jobs and no
 * credentials. xUnit makes a new instance for each test, so each test gets its own GUID job id,
 * and per-job files never collide. WriteFile and ReadFile plant or inspect files in the format the
 * services are expected to use, all under AppContext.BaseDirectory.
 */
using System.Xml.Serialization;
using CommonAPI;
using LocalOprations;

namespace LocalOprations.Tests;

/// <summary>
/// Runs against the real XML files beside the test assembly; shared files are deleted before each
/// test and per-job files use a new job id.
/// </summary>
public class LocalOprationsTests
{
    /// <summary>
    /// Per-job files such as Sessions_, Credential_ and SelectiveMapping_ are named with this id,
    /// so it keeps each test's files apart from the others.
    /// </summary>
    private readonly string jobId = Guid.NewGuid().ToString();

    public LocalOprationsTests()
    {
        // File.Delete does not throw for a missing file, so the constructor clears whatever a
        // previous test left without checking first.
        foreach (var name in new[] { "Jobs.xml", "Credentials_Source.xml", "CredentialHistory_Source.xml" })
            File.Delete(PathOf(name));
    }

    /// <summary>
    /// Every path is resolved beside the test assembly, where the services under test are expected
    /// to keep their files.
    /// </summary>
    private static string PathOf(string name) => Path.Combine(AppContext.BaseDirectory, name);

    private static void WriteFile<T>(string name, T value)
    {
        // File.Create truncates an existing file, so a planted file fully replaces any older one
        // of the same name.
        using var stream = File.Create(PathOf(name));
        new XmlSerializer(typeof(T)).Serialize(stream, value);
    }

    private static T ReadFile<T>(string name)
    {
        using var stream = File.OpenRead(PathOf(name));
        return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
    }

    [Fact]
    public void JobStorage_SavesReplacesAndRemovesJobs()
    {
        var storage = new XmlJobStorageService();
        // With Jobs.xml deleted by the constructor, GetJobs gives null rather than an empty list.
        Assert.Null(storage.GetJobs());

        storage.SaveJob(new Job { Id = "a", Name = "First", SourceCredential = new Credential { Domain = "contoso.com" } });
        storage.SaveJob(new Job { Id = "b", Name = "Second" });
        // Saving id a again replaces the earlier job instead of adding a second one. The read-back
        // order is b then a, so the replaced job moves to the end.
        storage.SaveJob(new Job { Id = "a", Name = "First renamed" });
        // Removing an id that is not stored must not throw.
        storage.Remove("unknown");

        // A new service instance reads Jobs.xml again, which shows the changes were written to the
        // file and not only held in memory.
        var jobs = new XmlJobStorageService().GetJobs();
        Assert.Equal(new[] { "b", "a" }, jobs.Select(j => j.Id));
        Assert.Equal("First renamed", jobs[1].Name);

        storage.Remove("b");
        Assert.Equal("a", Assert.Single(storage.GetJobs()).Id);
    }

    [Fact]
    public void UserMapping_ReadGivesWrittenItemsBack_AndNullForUnknownJob()
    {
        var mapping = new XmlUserMappingService();
        // The items cover an enum ExchangeType, a StatusEnum, bool flags and Remark, so each kind
        // of field must survive the XML round trip.
        mapping.Write(jobId, new List<Items>
        {
            new() { Id = "u1", Name = "Adele", Type = "MailBox", Paths = "u1/calendars/c1", ExchangeType = CommonAPI.Type.calender, isSelected = true },
            new() { Id = "s1", Name = "Site", Type = "SharePoint", IsFile = true, Status = StatusEnum.Fail, Remark = "denied" }
        });

        var items = mapping.Read(jobId);
        Assert.Equal(2, items.Count);
        Assert.Equal(("u1/calendars/c1", CommonAPI.Type.calender, true), (items[0].Paths, items[0].ExchangeType, items[0].isSelected));
        Assert.Equal((StatusEnum.Fail, "denied", true), (items[1].Status, items[1].Remark, items[1].IsFile));
        // A job id with no file gives null, not an empty list.
        Assert.Null(mapping.Read(Guid.NewGuid().ToString()));
    }

    [Fact]
    public void Credentials_KeepTheActiveOneFirst_ReplaceHistoryOfTheSameDomain_AndRemoveByDomain()
    {
        var repo = new CredentialXmlRepository(EnumDomainRole.Source);
        // Unlike GetJobs, both credential reads give empty collections when nothing is stored.
        Assert.Empty(repo.ReadAll());
        Assert.Empty(repo.ReadAllHistroy());

        repo.WriteActive(new Credential { Domain = "contoso.com", TenantId = "t1" });
        repo.WriteActive(new Credential { Domain = "fabrikam.com", TenantId = "t2" });
        // Domains are compared without regard to case, so CONTOSO.com replaces contoso.com instead
        // of adding a third entry. The last written credential, t1, comes first.
        repo.WriteActive(new Credential { Domain = "CONTOSO.com", TenantId = "t1" });
        Assert.Equal(new[] { "t1", "t2" }, repo.ReadAll().Select(c => c.TenantId));

        repo.WriteHistory(new Credential { Domain = "contoso.com", ClientSecret = "old" });
        repo.WriteHistory(new Credential { Domain = "fabrikam.com", ClientSecret = "other" });
        // History follows the same rule: Contoso.com replaces the old contoso.com entry, and the
        // newest one, new, leads the list.
        repo.WriteHistory(new Credential { Domain = "Contoso.com", ClientSecret = "new" });
        Assert.Equal(new[] { "new", "other" }, repo.ReadAllHistroy().Select(c => c.ClientSecret));

        // A separate repository instance removes by domain, again ignoring case. The reads through
        // repo show the entry is gone from both the active list and the history.
        new CredentialXmlRepository(EnumDomainRole.Source).Remove(new Credential { Domain = "CONTOSO.COM" });
        Assert.Equal("t2", Assert.Single(repo.ReadAll()).TenantId);
        Assert.Equal("other", Assert.Single(repo.ReadAllHistroy()).ClientSecret);
    }

    [Fact]
    public void BackendFiles_AreReadPerJob_AndMissingOnesGiveNothing()
    {
        // Plants per-job files directly, named Sessions_<job>, FileProgress_<job> and
        // History_<job>_<session>_<type>, so the read services can be checked without anything
        // else writing them.
        WriteFile($"Sessions_{jobId}.xml", new List<SessionInfo>
        {
            new() { SessionId = "s1", Status = "Completed", StartTime = new DateTime(2026, 1, 2, 3, 4, 5), EndTime = new DateTime(2026, 1, 2, 4, 0, 0) },
            new() { SessionId = "s2", Status = "Running", StartTime = new DateTime(2026, 1, 3) }
        });
        WriteFile($"FileProgress_{jobId}.xml", new List<FileProgressStatus> { new() { FileName = "a.pst", FileSize = "2048", UploadedBytes = "1024" } });
        WriteFile($"History_{jobId}_s1_OneDrive.xml", new List<MigrationHistory>
        {
            new() { JobId = jobId, UserId = "u1", FileName = "one.docx" },
            new() { JobId = jobId, UserId = "u2", FileName = "two.docx" }
        });

        var sessions = new XmlSessionService(jobId).GetAllSessions();
        Assert.Equal(new DateTime(2026, 1, 2, 4, 0, 0), sessions[0].EndTime);
        // s2 was written without an EndTime, and the nullable EndTime comes back as null rather
        // than as a default date.
        Assert.Null(sessions[1].EndTime);
        Assert.Equal("1024", Assert.Single(new XmlFileProgressService().Read(jobId)).UploadedBytes);
        // An empty user id gives every history entry, while u2 narrows the result to that user's
        // single entry.
        Assert.Equal(2, new MigrationHistoryService(jobId, "s1", TypeEnum.OneDrive, "").GetAll().Count);
        Assert.Equal("two.docx", Assert.Single(new MigrationHistoryService(jobId, "s1", TypeEnum.OneDrive, "u2").GetAll()).FileName);

        // A type with no file, here MailBox, gives an empty list. Missing session and progress
        // files give null instead.
        Assert.Empty(new MigrationHistoryService(jobId, "s1", TypeEnum.MailBox, "").GetAll());
        Assert.Null(new XmlSessionService("unknown").GetAllSessions());
        Assert.Null(new XmlFileProgressService().Read("unknown"));
    }

    [Fact]
    public void JobFilesForTheBackend_AreWrittenPerJob_AndStatusIsOverwritten()
    {
        // Each service writes its own file, named by kind and job id. The asserts below
        // deserialize those files directly to check their format.
        new XmlJobCredentialStorageService().SaveCredentials(jobId, new Credential { TenantId = "t1" });
        new XmlUserSelectiveMapping().Write(jobId, new List<Items> { new() { Id = "u1", Paths = "u1/mailFolders/f1" } });
        new XmlUserSelectiveforOneDrive().Write(jobId, new List<Items> { new() { Id = "u1", Paths = "u1/drive/items/i1" } });
        new XmlExecutionStatusService().Update(jobId, new ExecutionStatus { JobId = jobId, Status = StatusEnum.Running });
        // The second Update replaces the first, so the file holds one ExecutionStatus with Paused.
        new XmlExecutionStatusService().Update(jobId, new ExecutionStatus { JobId = jobId, Status = StatusEnum.Paused });
        // JobsOverview.xml holds a single serialized int and is not keyed by job.
        new JobsOverviewOperations().SaveIntValue(1);

        Assert.Equal("t1", ReadFile<Credential>($"Credential_{jobId}.xml").TenantId);
        Assert.Equal("u1/mailFolders/f1", ReadFile<List<Items>>($"SelectiveMapping_{jobId}.xml")[0].Paths);
        Assert.Equal("u1/drive/items/i1", ReadFile<List<Items>>($"SelectiveOneDrive_{jobId}.xml")[0].Paths);
        Assert.Equal(StatusEnum.Paused, ReadFile<ExecutionStatus>($"ExecutionStatus_{jobId}.xml").Status);
        Assert.Equal(1, ReadFile<int>("JobsOverview.xml"));
    }
}
