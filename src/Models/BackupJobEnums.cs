/*
 * Option sets for a backup job: mode, method, source, schedule pattern and output format, each a
 * plain enum.
 */
namespace Solrevo.Office365Backup.Models;

public enum BackupMode
{
    Complete,
    Selective
}

public enum BackupMethodType
{
    Incremental,
    Full
}

public enum BackupSourceType
{
    Microsoft365,
    SharePoint
}

public enum SchedulePatternType
{
    Daily,
    Weekly,
    Monthly,
    Yearly
}

public enum OutputFormatType
{
    Pst,
    Eml,
    Msg,
    Pdf,
    OriginalFiles,
    Zip
}
