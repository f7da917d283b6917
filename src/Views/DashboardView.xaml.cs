/*
 * Code-behind for the dashboard control; it only loads the XAML.
 */
using System.Windows.Controls;

namespace Solrevo.Office365Backup.Views
{
    public partial class DashboardView : UserControl
    {
        public DashboardView()
        {
            InitializeComponent();
        }
    }
}
