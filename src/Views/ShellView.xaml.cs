/*
 * This is the code-behind for the main shell control. It wires the help menu and link buttons to
 * actions: it opens an about dialog or a licence dialog modally over the hosting window, starts
 * the default browser for the web links, and builds a licence request. The licence controller
 * created with the view is used only by that request.
 */
using LicenseApi;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;

namespace Solrevo.Office365Backup.Views
{
    public partial class ShellView : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// One controller is created per view with the given number and name; RequestLic is its
        /// only user here.
        /// </summary>
        LicenseController m_ObjController = new LicenseController(33, "Solrevo Office 365 Backup");
        public ShellView()
        {
            InitializeComponent();

        }
        /// <summary>
        /// This opens the help context menu from code, anchored under the button that was clicked,
        /// rather than waiting for a right click.
        /// </summary>
        private void HelpBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.HelpContextMenu.PlacementTarget = sender as Button;
            this.HelpContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            this.HelpContextMenu.IsOpen = true;

        }

        private void HelpBtn_ClickAbout(object sender, System.Windows.RoutedEventArgs e)
        {
            // The owner is the window holding this control, so the dialog stays above it and
            // ShowDialog blocks until it closes.
            var popWindow = new HelpPopView()
            {
                Owner = System.Windows.Window.GetWindow(this)
            };

            popWindow.ShowDialog();
        }

        private void HelpBtn_getLic(object sender, System.Windows.RoutedEventArgs e)
        {
            // The dialog receives this view's DataContext through m; m is null if the DataContext
            // is not a ShellViewModel.
            var popWindow = new license()
            {
                Owner = System.Windows.Window.GetWindow(this),
                m = DataContext as ViewModels.ShellViewModel
            };

            popWindow.ShowDialog();
        }
        private void HomeClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // UseShellExecute hands the address to the shell so the default browser opens it;
            // without it, .NET Core tries to run the address as an executable and fails.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = "https://solrevo.com/products/office-365-backup",
                UseShellExecute = true
            });
        }

        private void BuyNowClick(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = "https://solrevo.com/products/office-365-backup/buy-online",
                UseShellExecute = true
            });
        }

        private void ClickContactUS(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = "https://solrevo.com/contactUs",
                UseShellExecute = true
            });
        }
        private void RequestLic(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Three module entries, each an index paired with a display name, go to the
                // controller in this order.
                var objList = new List<SubscriptionRequestModel>();

                var objadd = new SubscriptionRequestModel();
                objadd.ModuleIndex = 34;
                objadd.ModelName = "Exchange Online Backup";

                var objadd1 = new SubscriptionRequestModel();
                objadd1.ModuleIndex = 33;
                objadd1.ModelName = "One Drive Backup";

                var objadd2 = new SubscriptionRequestModel();
                objadd2.ModuleIndex = 35;
                objadd2.ModelName = "SharePoint Backup";

                objList.Add(objadd);
                objList.Add(objadd1);
                objList.Add(objadd2);

                m_ObjController.GenerateCustomLicenceRequest(objList);
                // The message appears only if the request call returns without throwing.
                System.Windows.MessageBox.Show("Your Request file generate on Your Desktop");

            }
            catch (System.Exception)
            {
            }
        }

    }
}
