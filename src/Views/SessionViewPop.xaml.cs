/*
 * A popup window that lists the per-file results of one backup session and can export them as CSV.
 * The caller creates it and then calls LoadSessionBackup, which clears SessionItems and refills it
 * from MigrationHistoryService. Because the window is its own DataContext, the XAML binds straight
 * to SessionItems and sees every change. The export handler reads that same collection, so it
 * reflects whatever was loaded last.
 */
using CommonAPI;
using LocalOprations;
using Microsoft.Win32;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Solrevo.Office365Backup.Views;

namespace Solrevo.Office365Backup.Views
{
    public partial class SessionViewPop : Window
    {
        /// <summary>
        /// Shared by the list binding and the CSV export, so the export always matches what the
        /// grid shows.
        /// </summary>
        public ObservableCollection<ItemDetail> SessionItems { get; set; } = new ObservableCollection<ItemDetail>();

        public SessionViewPop()
        {
            InitializeComponent();
            DataContext = this; //important for direct binding
        }
        
        /// <summary>
        /// Exports the loaded rows to a CSV file the user picks. If the collection is empty it
        /// shows a message and writes nothing.
        /// </summary>
        private void localDownload(object sender, RoutedEventArgs e)
        {

            if (SessionItems == null || SessionItems.Count == 0)
            {
                MessageBox.Show("No data available to export.");
                return;
            }

            // Open SaveFileDialog
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Filter = "CSV File (*.csv)|*.csv",
                FileName = $"SessionBackup_{DateTime.Now:yyyyMMdd_HHmmss}.csv"
            };

            // ShowDialog returns null or false when the dialog is cancelled, and in that case
            // nothing is written.
            if (saveFileDialog.ShowDialog() == true)
            {
                // Every field is wrapped in quotes, and embedded quotes are doubled. Nine columns
                // in the same order as the header.
                Func<string, string> q = v => v?.Replace("\"", "\"\"");
                // Example: a FileName of a"b is written as "a""b"; a null value makes q return
                // null, which the interpolation renders as an empty quoted field "".
                StringBuilder csv = new StringBuilder();
                csv.AppendLine("JobId,UserId,Source Path,Destination Path,File Name,Status,Uploaded File,Total File Size,Remark");

                foreach (var item in SessionItems)
                {
                    // UploadedBytes is written before FileSize, which matches the header's
                    // "Uploaded File" then "Total File Size" order.
                    csv.AppendLine(
                        $"\"{q(item.JobId)}\"," +
                        $"\"{q(item.UserId)}\"," +
                        $"\"{q(item.SourcePath)}\"," +
                        $"\"{q(item.DestinationPath)}\"," +
                        $"\"{q(item.FileName)}\"," +
                        $"\"{q(item.Status)}\"," +
                        $"\"{q(item.UploadedBytes)}\"," +
                        $"\"{q(item.FileSize)}\"," +
                        $"\"{q(item.Remark)}\""
                    );
                }

                // Encoding.UTF8 writes a byte order mark at the start of the file, and an existing
                // file at the chosen path is overwritten.
                File.WriteAllText(saveFileDialog.FileName, csv.ToString(), Encoding.UTF8);

                MessageBox.Show("CSV exported successfully.", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Clearing first means a repeated call replaces the rows instead of appending to them.
        /// Only nine fields of each row are copied, so FileId, Failed, Skipped, LastUpdated and
        /// Type keep their defaults.
        /// </summary>
        public void LoadSessionBackup(string jobId, string sessionId,TypeEnum type, string userId)
        {
            SessionItems.Clear();
            //Fetch fresh log from DB
            var service = new MigrationHistoryService(jobId, sessionId, type,userId);
            var logs = service.GetAll();

            foreach (var log in logs)
            {
                SessionItems.Add(new ItemDetail
                {
                    JobId = log.JobId,
                    UserId = log.UserId,
                    FileName = log.FileName,
                    SourcePath = log.SourcePath,
                    DestinationPath = log.DestinationPath,
                    FileSize = log.FileSize,
                    UploadedBytes = log.UploadedBytes,
                    Remark = log.Remark,
                    Status = log.Status,
                });
            }
        }
    }

    /// <summary>
    /// One row of the session list; sizes and byte counts are kept as strings and exported as they
    /// are.
    /// </summary>
    public class ItemDetail
    {
        public string JobId { get; set; }
        public string UserId { get; set; }

        public string FileId { get; set; }
        public string FileName { get; set; }
        public string SourcePath { get; set; }
        public string DestinationPath { get; set; }
        public string Status { get; set; }
        public string FileSize { get; set; }
        public string UploadedBytes { get; set; }
        public string Failed { get; set; }
        public string Skipped { get; set; }
        public DateTime LastUpdated { get; set; }
        public string Type { get; set; }
        public string Remark { get; set; }
    }
}
