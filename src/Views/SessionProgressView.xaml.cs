/*
 * Code-behind for the session progress control; the constructor only builds the XAML, and callers
 * assign UserJobId and SessionId through the public properties.
 */
using LocalOprations;
using System.Windows.Controls;
using Solrevo.Office365Backup.Views;

namespace Solrevo.Office365Backup.Views
{
    public partial class SessionProgressView : UserControl
    {

        public string? UserJobId { get; set; }
        public string? SessionId { get; set; }
        public SessionProgressView(string userJobId, string error, Action navigateToMonitoring)
        {
            InitializeComponent();
        }



    }
}
