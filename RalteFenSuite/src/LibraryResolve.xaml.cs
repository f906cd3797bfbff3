/*
 * Dialog for choosing a library path, either from the Paths list shown in Selector or from a .dll
 * file picked in a file dialog. Double-clicking a row, or pressing a key, takes the selected row's
 * key as SelectedPath and closes the window. The caller fills Paths before showing it and reads
 * SelectedPath afterwards.
 */
using Microsoft.Win32;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace BeldeVia.Training.GUI
{
    /// <summary>
    /// Interaction logic for LibraryResolve.xaml
    /// </summary>
    public partial class LibraryResolve : Window
    {
        public LibraryResolve()
        {
            InitializeComponent();
            DataContext = this;
        }

        /// <summary>
        /// Stays null if the window closes without a choice.
        /// </summary>
        public string SelectedPath;

        public Dictionary<string, string> Paths { get; internal set; }

        private void Browse_Click(object sender, RoutedEventArgs e)
        {
            // Configure open file dialog box
            var dlg = new OpenFileDialog
            {
                Multiselect = false,
                Filter = "raltefen dll|*.dll"
            };

            // Show open file dialog box
            if (dlg.ShowDialog() == true)
            {
                SelectedPath = dlg.FileName;
                Close();
            }
        }

        private void Selector_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var index = Selector.SelectedIndex;
            if (index >= 0)
            {
                // Relies on Selector listing the rows in the same order as Paths.Keys; index 2
                // picks the third key.
                SelectedPath = Paths.Keys.ToList()[index];
                Close();
            }
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Keys 1 to 9 select rows 0 to 8, so pressing 3 selects the third row.
            if (e.Key >= Key.D1 && e.Key <= Key.D9)
            {
                Selector.SelectedIndex = e.Key - Key.D1;
            }
            else if (e.Key >= Key.NumPad1 && e.Key <= Key.NumPad9)
            {
                Selector.SelectedIndex = e.Key - Key.NumPad1;
            }

            // Runs for every key, so any key press while a row is selected confirms that row and
            // closes the dialog.
            Selector_MouseDoubleClick(sender, null);
        }
    }
}
