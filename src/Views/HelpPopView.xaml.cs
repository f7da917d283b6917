/*
 * Code-behind for a help popup window: one button closes it, and hyperlinks open in the system's
 * default browser.
 */
using Solrevo.Office365Backup.ViewModels;
using System.Diagnostics;
using System.Windows;

namespace Solrevo.Office365Backup.Views
{
    public partial class HelpPopView : Window
    {
        public HelpPopView()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The help popup's close button calls this handler, which closes only this window.
        /// </summary>
        private void CloseInAppHelp_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }


        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // Open the link in the default browser
            try
            {
                // UseShellExecute must be true so that the URL is passed to the shell's default
                // handler rather than run as an executable, and any failure is swallowed silently.
                Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            }
            catch (Exception)
            {
            }

            // Handle navigation to prevent default behavior
            e.Handled = true;
        }
    }
}
