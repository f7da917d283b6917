/*
 * Holds the destination step of job creation: the backup folder, and for each of Mailbox, OneDrive
 * and SharePoint an enabled flag, an incremental flag and a date range. Setters write through at
 * once to the shared CJobConfig.jobDetails, so the job being built follows the screen as it
 * changes. For each service, the enabled setter calls both the filter and the incremental method,
 * the date setters call the filter method, and the incremental setter calls the incremental
 * method. Only the folder dialog writes DestinationPath; assigning BackupPath alone changes just
 * the display.
 */
using CommonAPI;
using Microsoft.Win32;
using Solrevo.Office365Backup.Models;
using Solrevo.Office365Backup.Views;
using System.Windows;
using System.Windows.Input;

namespace Solrevo.Office365Backup.ViewModels
{
    public sealed class DestinationStepViewModel : ViewModelBase
    {
        Job? m_userJob;
        bool _isMailboxEnabled;
        bool _isOneDriveEnabled;
        bool _isSharePointEnabled;
        bool _isMailboxIncremental;
        bool _isSharePointIncremental;
        bool _isOneDriveIncremental;
        public string _backupPath = "Select Backup Path";
        private DateTime _filterStartDate = DateTime.Now;
        private DateTime _filterEndDate = DateTime.Now;
        private DateTime _oneDriveStartDate = DateTime.Now;
        private DateTime _oneDriveEndDate = DateTime.Now;
        private DateTime _sharePointStartDate = DateTime.Now;
        private DateTime _sharePointEndDate = DateTime.Now;
        public string? maildatefilter = "";
        public string? onedrivedatefilter = "";
        public string? sharepointdatefilter = "";
        public DestinationStepViewModel()
        {
            BrowseFolderCommand = new RelayCommand(ExecuteBrowseFolder);

        }

        public ICommand BrowseFolderCommand { get; }

        /// <summary>
        /// Raises a change only when the text differs; the initial value is display text, not a
        /// folder.
        /// </summary>
        public string BackupPath
        {
            get => _backupPath;
            set
            {
                if (_backupPath != value)
                {
                    _backupPath = value;
                    OnPropertyChanged(nameof(BackupPath));
                }
            }
        }

        /// <summary>
        /// Raises a change on every set, even to the same value, then rewrites the mailbox filter
        /// and incremental flag, so setting false again still clears both in the job config.
        /// </summary>
        public bool IsMailboxEnabled
        {
            get => _isMailboxEnabled;
            set
            {
                _isMailboxEnabled = value;
                OnPropertyChanged(nameof(IsMailboxEnabled));
                UpdateMailboxFilterString();
                UpdateMailboxIncremental();
            }
        }

        public bool IsOneDriveIncremental
        {
            get => _isOneDriveIncremental;
            set
            {
                _isOneDriveIncremental = value;
                OnPropertyChanged(nameof(IsOneDriveIncremental));
                UpdateOneDrive();

            }
        }
        public bool IsSharePointIncremental
        {
            get => _isSharePointIncremental;
            set
            {
                _isSharePointIncremental = value;
                OnPropertyChanged(nameof(IsSharePointIncremental));
                UpdateSharePoint();
            }
        }
        public void UpdateOneDrive()
        {
            // The incremental flag is stored as true only while the service itself is enabled;
            // toggling either box calls this, so both orders store the same flag.
            if (IsOneDriveEnabled == true && IsOneDriveIncremental == true)
            {
                CJobConfig.jobDetails.incrementalOndrive = true;
            }
            else
            {
                CJobConfig.jobDetails.incrementalOndrive = false;
            }
        }
        public void UpdateSharePoint()
        {
            if (IsSharePointEnabled == true && IsSharePointIncremental == true)
            {
                CJobConfig.jobDetails.incrementalSharePoint = true;
            }
            else
            {
                CJobConfig.jobDetails.incrementalSharePoint = false;
            }
        }
        public bool IsMailboxIncremental
        {
            get => _isMailboxIncremental;
            set
            {
                _isMailboxIncremental = value;
                OnPropertyChanged(nameof(IsMailboxIncremental));
                UpdateMailboxIncremental();
            }
        }
        /// <summary>
        /// Same rule as the OneDrive method, written to incrementalMigration; for example, enabled
        /// true with incremental false stores false.
        /// </summary>
        public void UpdateMailboxIncremental()
        {
            if (IsMailboxEnabled == true && IsMailboxIncremental == true)
            {
                CJobConfig.jobDetails.incrementalMigration = true;
            }
            else
            {
                CJobConfig.jobDetails.incrementalMigration = false;
            }
        }

        /// <summary>
        /// A date after the current end is refused with a message box; the stored start is kept and
        /// no change is raised, while equal dates pass. Both ends start at construction time, so
        /// moving a range forward needs the end moved first. With 1 to 10 March, setting start to
        /// 15 March is refused, but setting end to 20 March and then start to 15 March works.
        /// </summary>
        public DateTime FilterStartDate
        {
            get => _filterStartDate;
            set
            {
                if (value > FilterEndDate) { MessageBox.Show("Start Date cannot be greater than End Date!", "Validation Error", MessageBoxButton.OK); return; }
                _filterStartDate = value;
                OnPropertyChanged(nameof(FilterStartDate));
                UpdateMailboxFilterString();
            }
        }

        /// <summary>
        /// Mirror check: an end before the start is refused, and nothing is stored or updated.
        /// </summary>
        public DateTime FilterEndDate
        {
            get => _filterEndDate;
            set
            {
                if (value < FilterStartDate) { MessageBox.Show("End Date cannot be less than Start Date!", "Validation Error", MessageBoxButton.OK, MessageBoxImage.Warning); return; }
                _filterEndDate = value;
                OnPropertyChanged(nameof(FilterEndDate));
                UpdateMailboxFilterString();
            }
        }

        // OneDrive Date Range
        public bool IsOneDriveEnabled
        {
            get => _isOneDriveEnabled;
            set
            {
                // Like the mailbox toggle, this rewrites the OneDrive filter and incremental flag
                // on every set.
                _isOneDriveEnabled = value;
                OnPropertyChanged(nameof(IsOneDriveEnabled));
                UpdateOneDriveFilterString();
                UpdateOneDrive();
            }
        }

        /// <summary>
        /// Same range rules as the mailbox dates, checked only against the OneDrive end and start;
        /// each service's range is independent.
        /// </summary>
        public DateTime OneDriveStartDate
        {
            get => _oneDriveStartDate;
            set
            {
                if (value > OneDriveEndDate) { MessageBox.Show("Start Date cannot be greater than End Date!", "Validation Error", MessageBoxButton.OK, MessageBoxImage.Warning); return; }
                _oneDriveStartDate = value;
                OnPropertyChanged(nameof(OneDriveStartDate));
                UpdateOneDriveFilterString();
            }
        }

        public DateTime OneDriveEndDate
        {
            get => _oneDriveEndDate;
            set
            {
                if (value < OneDriveStartDate) { MessageBox.Show("End Date cannot be less than Start Date!", "Validation Error", MessageBoxButton.OK, MessageBoxImage.Warning); return; }
                _oneDriveEndDate = value;
                OnPropertyChanged(nameof(OneDriveEndDate));
                UpdateOneDriveFilterString();
            }
        }

        public bool IsSharePointEnabled
        {
            get => _isSharePointEnabled;
            set
            {
                // Writes the SharePoint filter and incremental flag after every set.
                _isSharePointEnabled = value;
                OnPropertyChanged(nameof(IsSharePointEnabled));
                UpdateSharePointFilterString();
                UpdateSharePoint();
            }
        }

        public DateTime SharePointStartDate
        {
            get => _sharePointStartDate;
            set
            {
                if (value > SharePointEndDate) { MessageBox.Show("Start Date cannot be greater than End Date!", "Validation Error", MessageBoxButton.OK, MessageBoxImage.Warning); return; }
                _sharePointStartDate = value;
                OnPropertyChanged(nameof(SharePointStartDate));
                UpdateSharePointFilterString();
            }
        }

        public DateTime SharePointEndDate
        {
            get => _sharePointEndDate;
            set
            {
                if (value < SharePointStartDate) { MessageBox.Show("End Date cannot be less than Start Date!", "Validation Error", MessageBoxButton.OK, MessageBoxImage.Warning); return; }
                _sharePointEndDate = value;
                OnPropertyChanged(nameof(SharePointEndDate));
                UpdateSharePointFilterString();
            }
        }

        /// <summary>
        /// Writes the range to the job config only while the service is enabled. When disabled, the
        /// job config receives null while the local field ends as "Disabled" for display, so the
        /// two differ in that case.
        /// </summary>
        private void UpdateMailboxFilterString()
        {
            if (IsMailboxEnabled)
            {
                // Example: 3 March to 9 April 2025 gives "03-03-2025 to 09-04-2025"; the format is
                // day first, in the Gregorian calendar, regardless of culture.
                maildatefilter = FormattableString.Invariant($"{FilterStartDate:dd-MM-yyyy} to {FilterEndDate:dd-MM-yyyy}");
                CJobConfig.jobDetails.dateFilterMail = maildatefilter;
            }
            else
            {
                maildatefilter = null;
                CJobConfig.jobDetails.dateFilterMail = maildatefilter;
                maildatefilter = "Disabled";
            }
        }

        /// <summary>
        /// Same pattern as the mailbox method, written to dateFilterOneDrive.
        /// </summary>
        private void UpdateOneDriveFilterString()
        {
            if (IsOneDriveEnabled)
            {
                onedrivedatefilter = FormattableString.Invariant($"{OneDriveStartDate:dd-MM-yyyy} to {OneDriveEndDate:dd-MM-yyyy}");
                CJobConfig.jobDetails.dateFilterOneDrive = onedrivedatefilter;
            }
            else
            {
                onedrivedatefilter = null;
                CJobConfig.jobDetails.dateFilterOneDrive = onedrivedatefilter;
                onedrivedatefilter = "Disabled";
            }
        }

        /// <summary>
        /// Same pattern again, written to dateFilterSharepoint.
        /// </summary>
        private void UpdateSharePointFilterString()
        {
            if (IsSharePointEnabled)
            {
                sharepointdatefilter = FormattableString.Invariant($"{SharePointStartDate:dd-MM-yyyy} to {SharePointEndDate:dd-MM-yyyy}");
                CJobConfig.jobDetails.dateFilterSharepoint = sharepointdatefilter;
            }
            else
            {
                sharepointdatefilter = null;
                CJobConfig.jobDetails.dateFilterSharepoint = sharepointdatefilter;
                sharepointdatefilter = "Disabled";
            }
        }

        private void UpdateAllFilters()
        {
            UpdateMailboxFilterString();
            UpdateOneDriveFilterString();
            UpdateSharePointFilterString();
        }
        /// <summary>
        /// Date ranges and incremental boxes are not reset; turning services off writes null
        /// filters and cleared incremental flags to the job config through the setters.
        /// </summary>
        public void Reset()
        {
            // All default values ko empty kar dein
            BackupPath = "Select Backup Path";

            // The BackupPath assignment above only changes the display; jobDetails.DestinationPath
            // keeps whatever the last browse wrote.
            IsMailboxEnabled = false;
            IsOneDriveEnabled = false;
            IsSharePointEnabled = false;
        }
        /// <summary>
        /// Opens a folder picker at the current path if that folder exists, otherwise at C:\, which
        /// covers the placeholder text.
        /// </summary>
        private void ExecuteBrowseFolder()
        {
            var dialog = new OpenFolderDialog()
            {
                Title = "Select Backup Destination Directory",
                InitialDirectory = Directory.Exists(BackupPath) ? BackupPath : "C:\\"
            };


            // ShowDialog returns a nullable bool, so comparing with true treats both false and
            // null as a cancel that changes nothing.
            if (dialog.ShowDialog() == true)
            {
                string selectedPath = dialog.FolderName;

                // Path ke end mein "\" lagana zaroori ho to:
                if (!selectedPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    // "D:\Backups" becomes "D:\Backups\", while a drive root such as "D:\" already
                    // ends with a separator and stays as is.
                    selectedPath += Path.DirectorySeparatorChar;
                }

                this.BackupPath = selectedPath;
                // The display and the job config get the same string, so both hold the trailing
                // separator.
                CJobConfig.jobDetails.DestinationPath = selectedPath;
            }
        }
       
    }
    public class HistoryCredential
    {
        public HistoryCredential()
        {
        }
    }
}
