using System.Text.Json;
using System.Text.Json.Serialization;

namespace MOCommunicator;

/// <summary>
/// A user of the tenant.
/// </summary>
public class GraphUser
{
    public string Id { get; set; }
    public string DisplayName { get; set; }
}

/// <summary>
/// A mail folder, or a contact folder (Graph gives those no child count, so it stays 0).
/// </summary>
public class OutlookFolder
{
    public string id { get; set; }
    public string displayName { get; set; }
    public int childFolderCount { get; set; }
}

/// <summary>
/// A user's calendar (Graph calls its title "name").
/// </summary>
public class GraphCalendar
{
    public string Id { get; set; }

    [JsonPropertyName("name")]
    public string DisplayName { get; set; }
}

/// <summary>
/// A user's to-do list.
/// </summary>
public class TodoList
{
    public string Id { get; set; }
    public string DisplayName { get; set; }
}

/// <summary>
/// A file or folder in a OneDrive or a SharePoint document library; Graph marks each with a facet.
/// </summary>
public class DriveItem
{
    public string Id { get; set; }
    public string Name { get; set; }
    public JsonElement? File { get; set; }
    public JsonElement? Folder { get; set; }
    public bool isFile => File != null;
    public bool IsFolder => Folder != null;
}

/// <summary>
/// A SharePoint site; Name is its display name.
/// </summary>
public class SharePointSite
{
    public string Id { get; set; }

    [JsonPropertyName("displayName")]
    public string Name { get; set; }

    public string WebUrl { get; set; }
}

/// <summary>
/// A document library of a site.
/// </summary>
public class SiteDrive
{
    [JsonPropertyName("id")]
    public string driveId { get; set; }

    public string name { get; set; }
}

internal class Organization
{
    public List<VerifiedDomain> VerifiedDomains { get; set; } = new();
}

internal class VerifiedDomain
{
    public string Name { get; set; }
    public bool IsDefault { get; set; }
}
