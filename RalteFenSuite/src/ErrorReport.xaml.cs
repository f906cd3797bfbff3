/*
 * Error report window whose DataContext holds the report; its buttons copy the report text, close
 * the window, or open a support link.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Documents;

namespace BeldeVia.Training.GUI
{
    public partial class ErrorReport : Window
    {
        public ErrorReport()
        {
            InitializeComponent();
        }

        private void MailToSupport(object sender, RoutedEventArgs e)
        {
            // The shell opens the link's URI with its default handler, so the sender must be a
            // Hyperlink with NavigateUri set.
            Process.Start((sender as Hyperlink).NavigateUri.ToString());
        }

        private void CloseReport(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void CopyToClipboard(object sender, RoutedEventArgs e)
        {
            // Copies the report's ToString text, so DataContext must be set before this is
            // clicked.
            Clipboard.SetText(DataContext.ToString());
        }
    }
}
