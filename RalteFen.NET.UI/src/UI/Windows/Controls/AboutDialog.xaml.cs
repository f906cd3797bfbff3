/*
 * About window that shows the suite version. It applies a licence update file to the control in
 * its data context and reports success or the error in a message box.
 */
using System.IO;
using System.Windows;
using BeldeVia.Training;
using Microsoft.Win32;
using Texts = BeldeVia.Training.UI.Properties.Resources;

namespace BeldeVia.UI.Windows.Controls
{
    /// <summary>
    /// The versions of the suite and of the library, and the licence of the control it has as data context.
    /// </summary>
    public partial class AboutDialog
    {
        public AboutDialog()
        {
            InitializeComponent();
            suiteVersion.Text = "Version " + new Version();
        }

        private void LoadLicenseClick(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog { Filter = "Licence update|*.vlicu" };
            // Cancelling the file dialog returns without touching the licence.
            if (dialog.ShowDialog() != true)
            {
                return;
            }
            // Any exception from reading the file, a missing control or ApplyUpdate is shown as
            // its message instead of leaving the click handler.
            try
            {
                ((IControl)DataContext).License.ApplyUpdate(File.ReadAllText(dialog.FileName));
                MessageBox.Show(this, Texts.Generic_LicenseSuccess, Texts.About_LoadLicense, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(this, ex.Message, Texts.About_LoadLicense, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
