/*
 * Code-behind for the loading window; the constructor only builds its XAML.
 */
using System.Windows;

namespace Solrevo.Office365Backup.Views
{
    public partial class LoadingWindow : Window
    {
        public LoadingWindow()
        {
            InitializeComponent();
        }
    }
}
