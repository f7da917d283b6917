/*
 * Code-behind for the create-job control that only loads its XAML markup.
 */
using System.Windows.Controls;

namespace Solrevo.Office365Backup.Views
{
    public partial class CreateBackupJobView : UserControl
    {
        public CreateBackupJobView()
        {
            InitializeComponent();
        }
    }
}
