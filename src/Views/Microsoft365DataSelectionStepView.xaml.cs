/*
 * Code-behind for the Microsoft 365 data selection step control; it has no logic beyond loading
 * its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;
using Solrevo.Office365Backup.Views;

namespace Solrevo.Office365Backup.Views
{
    public partial class Microsoft365DataSelectionStepView : UserControl
    {
        public Microsoft365DataSelectionStepView()
        {
            InitializeComponent();
        }
    }
}
