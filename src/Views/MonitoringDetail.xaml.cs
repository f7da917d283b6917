/*
 * Code-behind for the monitoring detail control; the constructor only calls InitializeComponent,
 * so its content and bindings come entirely from XAML.
 */
using CommonAPI;
using LocalOprations;
using Solrevo.Office365Backup.Views;
using System.Windows.Controls;
using System.Windows.Threading;


namespace Solrevo.Office365Backup.Views
{
    public partial class MonitoringDetail : UserControl
    {
        public MonitoringDetail()
        {
            InitializeComponent();
            
        }
    }
}
