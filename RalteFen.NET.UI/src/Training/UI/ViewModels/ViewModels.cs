using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Xml;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;

namespace BeldeVia.Training.UI.ViewModels
{
    /// <summary>
    /// A view of a database was selected.
    /// </summary>
    public delegate void ViewSelectedHandler(ViewKey view);

    /// <summary>
    /// Sent when the view selected in a database's explorer changes.
    /// </summary>
    public class ViewSelectedMessage
    {
        public ViewSelectedMessage(IDatabase database, ViewKey view)
        {
            Database = database;
            View = view;
        }

        public IDatabase Database { get; }

        public ViewKey View { get; }
    }

    /// <summary>
    /// Base of the panels' view models: change notification, and a cleanup that stops their messages.
    /// </summary>
    public abstract class PanelViewModel : INotifyPropertyChanged, ICleanup
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void Cleanup()
        {
            Messenger.Default.Unregister(this);
        }

        protected void RaisePropertyChanged(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }

    /// <summary>
    /// The view shown in the viewer: the one selected in the explorer of the same database.
    /// </summary>
    public interface IViewerViewModel : ICleanup, INotifyPropertyChanged
    {
        IDatabase Database { get; }

        ViewKey View { get; }

        /// <summary>
        /// The view's image, null while no view is selected.
        /// </summary>
        IImage Image { get; }

        /// <summary>
        /// The tool's marking of the view's sample, null for a stream's database.
        /// </summary>
        IMarking Marking { get; }

        string DisplayChannelFormat { get; set; }
    }

    /// <summary>
    /// No database, no view model: null for a null database.
    /// </summary>
    public interface IViewerViewModelFactory
    {
        IViewerViewModel Create(IDatabase database);
    }

    public class ViewerViewModel : PanelViewModel, IViewerViewModel
    {
        public ViewerViewModel(IDatabase database)
        {
            Database = database;
            Messenger.Default.Register<ViewSelectedMessage>(this, message =>
            {
                if (message.Database == Database)
                {
                    Show(message.View);
                }
            });
        }

        public IDatabase Database { get; }

        public ViewKey View { get; private set; }

        public IImage Image { get; private set; }

        public IMarking Marking { get; private set; }

        public string DisplayChannelFormat { get; set; }

        private void Show(ViewKey view)
        {
            View = view;
            try
            {
                Image = view == null ? null : Database.GetViewImage(view, DisplayChannelFormat, 0);
                Marking = view == null ? null : (Database as IToolDatabase)?.GetMarking(view);
            }
            catch (LogicException)
            {
                // A sample exported without its image: the view is shown without it.
                Image = null;
                Marking = null;
            }
            RaisePropertyChanged(nameof(View));
            RaisePropertyChanged(nameof(Image));
            RaisePropertyChanged(nameof(Marking));
        }
    }

    public class ViewerViewModelFactory : IViewerViewModelFactory
    {
        public IViewerViewModel Create(IDatabase database) => database == null ? null : new ViewerViewModel(database);
    }

    /// <summary>
    /// The views of a database under a filter, and the selected one.
    /// </summary>
    public interface IDatabaseExplorerViewModel : INotifyPropertyChanged
    {
        IDatabase Database { get; }

        /// <summary>
        /// The filter the views are listed under; setting it lists them again and keeps it among the recent filters.
        /// </summary>
        Filter Filter { get; set; }

        IReadOnlyList<ViewKey> Views { get; }

        ViewKey SelectedView { get; set; }

        ObservableCollection<Filter> RecentFilters { get; }
    }

    /// <summary>
    /// No database, no view model: null for a null database.
    /// </summary>
    public interface IDatabaseExplorerViewModelFactory
    {
        IDatabaseExplorerViewModel Create(IDatabase database, ObservableCollection<Filter> recentFilters);
    }

    public class DatabaseExplorerViewModel : PanelViewModel, IDatabaseExplorerViewModel
    {
        private Filter filter;
        private ViewKey selectedView;

        public DatabaseExplorerViewModel(IDatabase database, ObservableCollection<Filter> recentFilters)
        {
            Database = database;
            RecentFilters = recentFilters ?? new ObservableCollection<Filter>();
            Filter = RecentFilters.FirstOrDefault() ?? new Filter();
        }

        public IDatabase Database { get; }

        public ObservableCollection<Filter> RecentFilters { get; }

        public IReadOnlyList<ViewKey> Views { get; private set; } = new ViewKey[0];

        public Filter Filter
        {
            get { return filter; }
            set
            {
                filter = value ?? new Filter();
                Views = Database?.List(filter.Value, filter.SortCriteria, filter.Ascending) ?? new List<ViewKey>();
                var same = RecentFilters.FirstOrDefault(f => f.Value == filter.Value && f.SortCriteria == filter.SortCriteria && f.Ascending == filter.Ascending);
                if (same != null)
                {
                    RecentFilters.Remove(same);
                }
                RecentFilters.Insert(0, filter);
                RaisePropertyChanged(nameof(Filter));
                RaisePropertyChanged(nameof(Views));
                SelectedView = Views.FirstOrDefault(v => v.ToString() == selectedView?.ToString());
            }
        }

        public ViewKey SelectedView
        {
            get { return selectedView; }
            set
            {
                selectedView = value;
                RaisePropertyChanged(nameof(SelectedView));
                Messenger.Default.Send(new ViewSelectedMessage(Database, value));
            }
        }
    }

    public class DatabaseExplorerViewModelFactory : IDatabaseExplorerViewModelFactory
    {
        public IDatabaseExplorerViewModel Create(IDatabase database, ObservableCollection<Filter> recentFilters) => database == null ? null : new DatabaseExplorerViewModel(database, recentFilters);
    }

    /// <summary>
    /// One line of a database's overview: a class, feature or tag with its counts and rates.
    /// </summary>
    public class SummaryRow
    {
        public string Name { get; set; }
        public string Found { get; set; }
        public string Trained { get; set; }
        public string Recall { get; set; }
        public string Precision { get; set; }
    }

    /// <summary>
    /// A database's summary: its counts, and a row per class, feature or tag its labels name.
    /// </summary>
    public interface IDatabaseOverviewViewModel : INotifyPropertyChanged
    {
        IDatabase Database { get; }

        /// <summary>
        /// "views, trained, labeled" of the database.
        /// </summary>
        string Counts { get; }

        IReadOnlyList<SummaryRow> Rows { get; }
    }

    /// <summary>
    /// No database, no view model: null for a null database.
    /// </summary>
    public interface IDatabaseOverviewViewModelFactory
    {
        IDatabaseOverviewViewModel Create(IDatabase database);
    }

    public class DatabaseOverviewViewModel : PanelViewModel, IDatabaseOverviewViewModel
    {
        public DatabaseOverviewViewModel(IDatabase database)
        {
            Database = database;
            var summary = (database as IToolDatabase)?.Summary();
            if (summary == null)
            {
                Counts = database == null ? "" : $"{database.List("", "name", true).Count} samples";
                Rows = new SummaryRow[0];
                return;
            }
            Counts = string.Format(CultureInfo.CurrentCulture, "{0} views, {1} trained, {2} labeled",
                summary.SelectSingleNode("//counts/@views")?.Value, summary.SelectSingleNode("//counts/@trained")?.Value, summary.SelectSingleNode("//counts/@labeled")?.Value);
            Rows = summary.SelectNodes("//all/views/class | //feature_metrics/feature | //feature_metrics/total | //tags/tag | //tags/total").Cast<XmlElement>().Select(row => new SummaryRow
            {
                Name = row.Name == "total" ? "Total" : row.GetAttribute("name") + row.GetAttribute("id"),
                Found = row.GetAttribute("found"),
                Trained = row.HasAttribute("trained") ? row.GetAttribute("trained") + "/" + row.GetAttribute("labeled") : row.GetAttribute("count"),
                Recall = Percent(row.GetAttribute("recall")),
                Precision = Percent(row.GetAttribute("precision")),
            }).ToList();
        }

        public IDatabase Database { get; }

        public string Counts { get; }

        public IReadOnlyList<SummaryRow> Rows { get; }

        /// <summary>
        /// A rate between 0 and 1 as a percentage with one decimal; "" when there is no rate.
        /// </summary>
        public static string Percent(string rate)
        {
            return double.TryParse(rate, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? (100 * value).ToString("0.0", CultureInfo.CurrentCulture) + "%" : "";
        }
    }

    public class DatabaseOverviewViewModelFactory : IDatabaseOverviewViewModelFactory
    {
        public IDatabaseOverviewViewModel Create(IDatabase database) => database == null ? null : new DatabaseOverviewViewModel(database);
    }

    /// <summary>
    /// The parameters of the selected tool.
    /// </summary>
    public interface IToolParametersViewModel : INotifyPropertyChanged
    {
        ITool Tool { get; }

        string Name { get; }

        string Type { get; }

        string ChannelFormat { get; }
    }

    public interface IToolParametersViewModelFactory
    {
        IToolParametersViewModel Create(ITool tool);
    }

    public class ToolParametersViewModel : PanelViewModel, IToolParametersViewModel
    {
        public ToolParametersViewModel(ITool tool)
        {
            Tool = tool;
        }

        public ITool Tool { get; }

        public string Name => Tool?.Name;

        public string Type => Tool?.Type;

        public string ChannelFormat => Tool?.Parameters.ChannelFormat;
    }

    public class ToolParametersViewModelFactory : IToolParametersViewModelFactory
    {
        public IToolParametersViewModel Create(ITool tool) => new ToolParametersViewModel(tool);
    }
}
