using CommonAPI;
using Solrevo.Office365Backup.Models;
using Solrevo.Office365Backup.Views;
using System.Windows;

namespace Solrevo.Office365Backup
{
    public partial class App : Application
    {
        /// <summary>
        /// Creates the backup database beside the executable, then opens the main window.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            DatabaseHandler.InitializeDatabase(new LogGenerator());
            new Window1().Show();
        }
    }
}
