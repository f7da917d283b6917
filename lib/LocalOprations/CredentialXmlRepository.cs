using CommonAPI;

namespace LocalOprations;

/// <summary>
/// Saved tenant accounts of one role: the accounts in use, the active one first
/// (Credentials_{role}.xml), and every account ever verified (CredentialHistory_{role}.xml).
/// Accounts are told apart by their domain.
/// </summary>
public class CredentialXmlRepository
{
    private readonly string activeFile;
    private readonly string historyFile;

    public CredentialXmlRepository(EnumDomainRole role)
    {
        activeFile = $"Credentials_{role}.xml";
        historyFile = $"CredentialHistory_{role}.xml";
    }

    public List<Credential> ReadAll() => XmlStore.Load<List<Credential>>(activeFile) ?? new List<Credential>();

    public List<Credential> ReadAllHistroy() => XmlStore.Load<List<Credential>>(historyFile) ?? new List<Credential>();

    /// <summary>
    /// Makes the account the active one, adding it if it is new.
    /// </summary>
    public void WriteActive(Credential credential)
    {
        var all = ReadAll();
        all.RemoveAll(x => SameDomain(x, credential));
        all.Insert(0, credential);
        XmlStore.Save(activeFile, all);
    }

    /// <summary>
    /// Adds the account, or replaces the one of the same domain in place.
    /// </summary>
    public void WriteHistory(Credential credential)
    {
        var all = ReadAllHistroy();
        int index = all.FindIndex(x => SameDomain(x, credential));
        if (index >= 0)
            all[index] = credential;
        else
            all.Add(credential);
        XmlStore.Save(historyFile, all);
    }

    /// <summary>
    /// Removes the account of the same domain from the accounts in use and from the history.
    /// </summary>
    public void Remove(Credential credential)
    {
        var all = ReadAll();
        all.RemoveAll(x => SameDomain(x, credential));
        XmlStore.Save(activeFile, all);
        var history = ReadAllHistroy();
        history.RemoveAll(x => SameDomain(x, credential));
        XmlStore.Save(historyFile, history);
    }

    private static bool SameDomain(Credential a, Credential b) =>
        string.Equals(a.Domain, b.Domain, StringComparison.OrdinalIgnoreCase);
}
