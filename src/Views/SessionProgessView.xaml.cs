using LocalOprations;
using System.Windows.Controls;
using Solrevo.Office365Backup.Views;

namespace Solrevo.Office365Backup.Views
{
    public partial class SessionProgessView : UserControl
    {

        public string? UserJobI { get; set; }
        public string? Sessiond { get; set; }
        /// <summary>
        /// The arguments are accepted but not stored or used; the properties above stay null.
        /// </summary>
        public SessionProgessView(string userJobI, string error, Action navigateToMonitoring)
        {
            InitializeComponent();
        }



    }
}
