/*
 * Makes sure a SQLite database file exists in the application's base directory and opens a
 * connection to it, logging file creation and any error through the supplied logger.
 */
using CommonAPI;
using MOCommunicator;
using Microsoft.Win32.TaskScheduler;
using System.Data.SQLite;
using System;
using System.IO;



namespace Solrevo.Office365Backup.Models;



public class DatabaseHandler
{
    /// <summary>
    /// The path comes from the base directory, not the current working directory.
    /// </summary>
    private static string dbpath = Path.Combine(
    AppDomain.CurrentDomain.BaseDirectory,
    "backupMetadata.db");

    private static string connectionString = $"Data source={dbpath}; Version=3;";

    public static void InitializeDatabase(LogGenerator logger)
    {
        try
        {
            if (!File.Exists(dbpath))
            {
                SQLiteConnection.CreateFile(dbpath);
                logger.WriteLog("new database create", 23, "InitializeDatabase");
            }
            using var connection = new SQLiteConnection(connectionString);
            connection.Open();
            using var command = connection.CreateCommand();
            command.ExecuteNonQuery();


        }
        catch (Exception ex)
        {
            // Errors are only logged and never rethrown, so callers cannot tell whether
            // initialization succeeded.
            logger.WriteLog(ex.Message, 44, "InitializeDatabase");
        }

    }






}
