namespace CommonAPI;

/// <summary>
/// State of a job or of one backed-up item, as the backend writes it and the app shows it.
/// </summary>
public enum StatusEnum
{
    Running,
    Paused,
    Stop,
    Stopped,
    Done,
    Skip,
    Fail
}

/// <summary>
/// Kind of data an item or a session backs up.
/// </summary>
public enum TypeEnum
{
    MailBox,
    OneDrive,
    SharePoint,
    MicrosoftTeamSessionBackup
}

/// <summary>
/// Kind of Exchange folder a mailbox item comes from.
/// </summary>
public enum Type
{
    mail,
    calender,
    contact,
    task
}

/// <summary>
/// Which side of a backup a stored account belongs to.
/// </summary>
public enum EnumDomainRole
{
    Source
}
