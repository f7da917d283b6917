/*
 * A license activation dialog with two modes chosen by radio buttons: an online key or an offline
 * .lic file. The radio handlers switch which input is editable, and the browse button fills the
 * file path box. On a successful activation, BtnActivate_Click sets the shared static
 * LiceNseAcitvated flag. In offline mode it then also calls licenses() on the ShellViewModel held
 * in m. Any exception during activation is caught and discarded, so the dialog stays open with no
 * message.
 */
using LicenseApi;
using Microsoft.Win32;
using System;
using System.IO;
using System.Windows;
using Solrevo.Office365Backup.ViewModels;

namespace Solrevo.Office365Backup.Views
{
    public partial class license : Window
    {
        /// <summary>
        /// Dereferenced after a successful offline activation, so the caller must assign it before
        /// that path runs.
        /// </summary>
        public ShellViewModel m;
        private string m_ToolIndex = "";
        /// <summary>
        /// Static, so the activated state is visible application-wide; this class only ever sets it
        /// to true.
        /// </summary>
        public static bool LiceNseAcitvated { get; set; }

        private string m_ToolName = "Solrevo Office 365 Backup";
        private int m_ToolId = 33;
        /// <summary>
        /// Overwritten by the online activation loop with each module id it tries.
        /// </summary>
        private int module_Id = 35;

        public license()
        {
            InitializeComponent();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void BtnActivate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // ================= ONLINE =================
                if (radiobuttonOnline.IsChecked == true)
                {
                    // Surrounding whitespace is trimmed, so a key made only of spaces counts as
                    // empty.
                    string key = tbLicenseKey.Text.Trim();

                    if (string.IsNullOrEmpty(key))
                    {
                        MessageBox.Show(
                            "Please select a valid file path/enter a valid key.",
                            m_ToolName,
                            MessageBoxButton.OK,
                            MessageBoxImage.Information);
                        return;
                    }
                    string str = "";
                    LicenseController licensecontroller = new LicenseApi.LicenseController(m_ToolId, m_ToolName);
                    string strOut = "";
                    // The loop tries module ids 33, 34 and 35 in turn and stops at the first
                    // success. Example: if 33 and 34 fail and 35 succeeds, the success box appears
                    // and str is cleared. If all three fail, str holds the failure text from 35
                    // only.
                    int module_Count = 33;

                    for (int i = 0; i < 3; i++)
                    {
                        module_Id = module_Count;
                        if (!licensecontroller.ActivateLicenseByKey(key, module_Id, ref strOut))
                        {
                            str = strOut;
                        }
                        else
                        {
                            MessageBox.Show("License activated successfully.", m_ToolName, MessageBoxButton.OK, MessageBoxImage.Information);
                            LiceNseAcitvated = true;
                            // Clearing str keeps the error box below from also appearing after a
                            // success.
                            str = null;
                            break;
                        }
                        module_Count++;
                    }


                    // No error is shown when str is empty, including when every failed call
                    // returned an empty strOut.
                    if (!string.IsNullOrEmpty(str))
                    { MessageBox.Show(str); }

                }
                else // ================= OFFLINE =================
                {
                    string filePath = LicenseFilePathTextBox.Text.Trim();

                    // Validates that the file exists before anything is handed to the license
                    // controller, so a mistyped path gets this message instead of a controller
                    // error.
                    if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
                    {
                        MessageBox.Show(
                            "Please select a valid file path.",
                            m_ToolName,
                            MessageBoxButton.OK,
                            MessageBoxImage.Information);
                        return;
                    }

                    LicenseController licensecontroller = new LicenseController(m_ToolId, m_ToolName);
                    string strOut = "";

                    // On failure the controller's message is shown as it is, and neither the flag
                    // nor the view model is touched.
                    if (!licensecontroller.ActivateLicense(filePath, ref strOut))
                    {
                        MessageBox.Show(strOut);
                        return;
                    }

                    MessageBox.Show(
                        "License activated successfully.",
                        m_ToolName,
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);
                    LiceNseAcitvated = true;

                    m.licenses();
                }
            }
            catch (Exception)
            {
            }
        }

        private void BrowseLicenseFile_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Filter = "License Files (*.lic)|*.lic",
                Title = "Select License File"
            };

            // Only a confirmed selection replaces the path box; cancelling keeps the previous
            // text.
            if (openFileDialog.ShowDialog() == true)
            {
                LicenseFilePathTextBox.Text = openFileDialog.FileName;
            }
        }

        /// <summary>
        /// Has no body, so this button currently does nothing.
        /// </summary>
        private void GenerateFile_Click(object sender, RoutedEventArgs e)
        {
        }


        private void radiobuttonOffline_Checked(object sender, RoutedEventArgs e)
        {
            if (radiobuttonOffline.IsChecked == true)
            {
                // Checked can fire while InitializeComponent is still building the XAML, before
                // the named fields are assigned, hence the null checks.
                if (tbLicenseKey != null)
                    tbLicenseKey.IsReadOnly = true;

                if (LicenseFilePathTextBox != null)
                    LicenseFilePathTextBox.IsReadOnly = false;

                if (btnBrowseLicenseFile != null)
                    btnBrowseLicenseFile.IsEnabled = true;
            }
        }

        /// <summary>
        /// Mirror of the offline handler: it enables key entry and locks the file path box and the
        /// browse button.
        /// </summary>
        private void radiobuttonOnline_Checked(object sender, RoutedEventArgs e)
        {
            if (radiobuttonOnline.IsChecked == true)
            {
                if (tbLicenseKey != null)
                    tbLicenseKey.IsReadOnly = false;

                if (LicenseFilePathTextBox != null)
                    LicenseFilePathTextBox.IsReadOnly = true;

                if (btnBrowseLicenseFile != null)
                    btnBrowseLicenseFile.IsEnabled = false;
            }
        }

    }
}
