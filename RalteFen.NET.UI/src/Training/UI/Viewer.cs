/*
 * Shows the image of its IViewerViewModel data context with the marking's outlines drawn over it.
 * The constructor keeps one subscription to the current view model, and each Marking change
 * redraws through Update. Update hands ImageView.Show the image and an overlay limited to the
 * selected view.
 */
using System.ComponentModel;
using BeldeVia.Training.UI.ViewModels;
using BeldeVia.UI;
using RalteFen.NET.UI.Interfaces;

namespace BeldeVia.Training.UI
{
    /// <summary>
    /// Shows the view selected in the explorer, with the tool's marking (data context: IViewerViewModel).
    /// </summary>
    public class Viewer : ImageView, IViewer
    {
        public Viewer()
        {
            DataContextChanged += (o, a) =>
            {
                // Unhooking the old view model stops it from redrawing this control once the data
                // context has moved on.
                if (a.OldValue is INotifyPropertyChanged old)
                {
                    old.PropertyChanged -= ViewModelChanged;
                }
                if (a.NewValue is INotifyPropertyChanged viewModel)
                {
                    viewModel.PropertyChanged += ViewModelChanged;
                }
                Update();
            };
        }

        private IViewerViewModel ViewModel => DataContext as IViewerViewModel;

        public string DisplayChannelFormat => ViewModel?.DisplayChannelFormat;

        private void ViewModelChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IViewerViewModel.Marking))
            {
                // Dispatcher.Invoke runs Update on this control's thread, so a Marking change
                // raised elsewhere can still touch the WPF elements.
                Dispatcher.Invoke(Update);
            }
        }

        private void Update()
        {
            var view = ViewModel?.View;
            var marking = ViewModel?.Marking;
            // Without a marking or a view the overlay is null. The filter goes by position in
            // Marking.Views: an Index of 2 outlines only the third view, and any negative Index
            // outlines them all.
            Show(ViewModel?.Image, marking == null || view == null ? null : marking.OverlayDrawing(DrawingContext, (v, index) => view.Index < 0 || index == view.Index));
        }
    }
}
