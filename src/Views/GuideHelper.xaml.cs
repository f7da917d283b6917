using System.Windows;

namespace Solrevo.Office365Backup.Views
{
    public partial class GuideHelper : Window
    {
        /// <summary>
        /// Shows the help page at filePath.
        /// </summary>
        public GuideHelper(string filePath)
        {
            InitializeComponent();
            Browser.Navigate(new Uri(filePath));
        }
    }
}
