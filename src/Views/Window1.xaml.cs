using System.Windows;
using System.Windows.Controls;
namespace Solrevo.Office365Backup.Views
{
    /// <summary>
    /// Interaction logic for Window1.xaml
    /// </summary>
    public partial class Window1 : Window
    {
        /// <summary>
        /// Only loads the XAML; the window has no logic of its own.
        /// </summary>
        public Window1()
        {
            InitializeComponent();
        }
    }
}
