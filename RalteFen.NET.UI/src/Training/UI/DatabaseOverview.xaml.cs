using System.Windows;
using RalteFen.NET.UI.Interfaces;

namespace BeldeVia.Training.UI
{
    /// <summary>
    /// The summary of the selected database; its buttons ask the explorer for a filter.
    /// </summary>
    public partial class DatabaseOverview : IDatabaseOverview
    {
        public DatabaseOverview()
        {
            InitializeComponent();
        }

        public event FilterRequestHandler FilterRequested;

        // With no database (no view model) there is nothing to filter: the buttons do nothing.
        private void AllViewsClick(object sender, RoutedEventArgs e)
        {
            if (DataContext != null)
                FilterRequested?.Invoke(new Filter());
        }

        private void LabeledFirstClick(object sender, RoutedEventArgs e)
        {
            if (DataContext != null)
                FilterRequested?.Invoke(new Filter("", "labeled", true));
        }
    }
}
