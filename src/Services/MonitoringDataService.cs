/*
 * Immutable records for backup job summaries and a browsable tree of backed-up data. Users carry
 * mailbox and OneDrive folders, and SharePoint sites carry libraries, all built from nested nodes.
 */
using System.Collections.Generic;

namespace Solrevo.Office365Backup.Services;

public sealed record BackupJobSummary(
    string Id,
    string Name,
    string Source,
    string Scope,
    string Method,
    string Destination,
    string Status);

public sealed record Microsoft365UserDataNode(
    string Id,
    string DisplayName,
    string Email,
    IReadOnlyList<BackupDataNode> MailboxFolders,
    IReadOnlyList<BackupDataNode> OneDriveFolders);


public sealed record SharePointSiteDataNode(
    string Id,
    string Name,
    string Url,
    IReadOnlyList<BackupDataNode> Libraries);


/// <summary>
/// Recursive node: each folder or item lists its own children, so one tree can be any depth.
/// </summary>
public sealed record BackupDataNode(
    string Id,
    string Name,
    string Type,
    IReadOnlyList<BackupDataNode> Children);
