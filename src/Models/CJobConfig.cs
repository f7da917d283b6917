/*
 * Keeps a single Job in a static field shared across the process.
 */
namespace Solrevo.Office365Backup.Models;

using CommonAPI;

public class CJobConfig
{
    public static Job jobDetails;
}
