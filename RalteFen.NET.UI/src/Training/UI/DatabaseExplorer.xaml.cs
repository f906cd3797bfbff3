/*
 * Code-behind of the database explorer: reads database and filter from its DataContext view model,
 * writes a new filter into it on Apply, and raises ViewSelected on list selection.
 */
using System.Windows;
using System.Windows.Controls;
using BeldeVia.Training.UI.ViewModels;
using RalteFen.NET.UI.Interfaces;

namespace BeldeVia.Training.UI
{
    /// <summary>
    /// Lists a database's views under a filter; the selected view is shown by the viewer.
    /// </summary>
    public partial class DatabaseExplorer : IDatabaseExplorer
    {
        public DatabaseExplorer()
        {
            InitializeComponent();
        }

        public event ViewSelectedHandler ViewSelected;

        /// <summary>
        /// Null when DataContext is another type, making Database and Filter null.
        /// </summary>
        private IDatabaseExplorerViewModel ViewModel => DataContext as IDatabaseExplorerViewModel;

        public IDatabase Database => ViewModel?.Database;

        public Filter Filter => ViewModel?.Filter;

        private void ApplyFilterClick(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                // Null filter text becomes empty, and the sort criterion is the chosen item's
                // Content as text.
                ViewModel.Filter = new Filter(filterText.Text ?? "", ((ComboBoxItem)sortCriteria.SelectedItem).Content.ToString(), true);
            }
        }

        private void ViewsSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ViewSelected?.Invoke(views.SelectedItem as ViewKey);
        }
    }
}
