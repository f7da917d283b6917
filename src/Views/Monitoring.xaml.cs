/*
 * Code-behind for the monitoring control; all behaviour comes from the XAML it loads in the
 * constructor.
 */
using CommonAPI;
using Solrevo.Office365Backup.Views;
using System.Windows;
using System.Windows.Controls;


namespace Solrevo.Office365Backup.Views
{
    public partial class Monitoring : UserControl
    {
        public Monitoring()
        {
            InitializeComponent();
        }      
    }
}
