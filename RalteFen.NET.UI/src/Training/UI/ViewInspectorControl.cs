using System.Windows.Controls;
using BeldeVia.UI;

namespace BeldeVia.Training.UI
{
    /// <summary>
    /// Shows one view of a database close up: its key, its image and its outline.
    /// </summary>
    public class ViewInspectorControl : DockPanel
    {
        private readonly TextBlock title = new TextBlock { Margin = new System.Windows.Thickness(4) };
        private readonly ImageView view = new ImageView();
        private ViewKey viewKey;

        public ViewInspectorControl()
        {
            SetDock(title, Dock.Top);
            Children.Add(title);
            Children.Add(view);
        }

        /// <summary>
        /// The database the inspected views belong to.
        /// </summary>
        public IDatabase Database { get; set; }

        /// <summary>
        /// The inspected view; null shows nothing.
        /// </summary>
        public ViewKey ViewKey
        {
            get { return viewKey; }
            set
            {
                viewKey = value;
                title.Text = value?.ToString() ?? "";
                var marking = value == null ? null : (Database as IToolDatabase)?.GetMarking(value);
                view.Show(value == null || Database == null ? null : Database.GetViewImage(value, null, 0),
                    marking?.OverlayDrawing(view.DrawingContext, (v, index) => index == value.Index));
            }
        }
    }
}
