using System.Windows;

namespace Solrevo.Office365Backup.Views
{
    public partial class GuidHelper : Window
    {
        /// <summary>
        /// Shows the help page at filePath.
        /// </summary>
        public GuidHelper(string filePath)
        {
            InitializeComponent();
            Browser.Navigate(new Uri(filePath));
        }
    }
}
