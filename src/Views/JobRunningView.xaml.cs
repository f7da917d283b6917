/*
 * Code-behind for the job-running control; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Solrevo.Office365Backup.Views
{
    public partial class JobRunningView : UserControl
    {
        public JobRunningView()
        {
            InitializeComponent();
        }
    }
}
