/*
 * Code-behind for the reports and logs control: it loads its XAML and declares an empty progress
 * bar handler.
 */
using System.Windows;
using System.Windows.Controls;
using Solrevo.Office365Backup.Views;
using static Solrevo.Office365Backup.Views.ReportsLogsView;
namespace Solrevo.Office365Backup.Views
{
    public partial class ReportsLogsView : UserControl
    {
        public ReportsLogsView()
        {
            InitializeComponent();
            
        }

        /// <summary>
        /// With an empty body, changes to the progress bar's value run no code here.
        /// </summary>
        private void ProgressBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {

        }
    }

    
}
