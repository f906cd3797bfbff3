using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BeldeVia.Training;
using BeldeVia.Training.UI;
using RalteFen.NET.UI.Interfaces;

namespace BeldeVia.UI
{
    /// <summary>
    /// Shows an image a stream processed, with the marking of the tool named ToolName; its buttons,
    /// one per tool, select that tool. Without a sample only a drop zone at its bottom takes the
    /// mouse, so that what lies under it stays usable.
    /// </summary>
    public class SampleViewer : DockPanel, ISampleViewer
    {
        private readonly ImageView view = new ImageView();
        private readonly WrapPanel tools = new WrapPanel();
        private readonly Border dropZone = new Border
        {
            Background = Brushes.WhiteSmoke,
            Padding = new Thickness(8),
            Child = new TextBlock { Text = BeldeVia.Training.UI.Properties.Resources.SampleViewer_DropHint, HorizontalAlignment = HorizontalAlignment.Center },
        };
        private ISample sample;
        private string toolName;

        public SampleViewer()
        {
            SetDock(tools, Dock.Top);
            SetDock(dropZone, Dock.Bottom);
            Children.Add(tools);
            Children.Add(dropZone);
            Children.Add(view);
            view.Visibility = Visibility.Collapsed;
        }

        public event ToolSelectedHandler ToolSelected;

        /// <summary>
        /// The processed image; null shows the drop zone only.
        /// </summary>
        public ISample Sample
        {
            get { return sample; }
            set
            {
                sample = value;
                view.Visibility = value == null ? Visibility.Collapsed : Visibility.Visible;
                dropZone.Visibility = value == null ? Visibility.Visible : Visibility.Collapsed;
                Background = value == null ? null : Brushes.White;
                tools.Children.Clear();
                foreach (var tool in value?.Tools ?? Enumerable.Empty<ITool>())
                {
                    var button = new Button { Content = tool.Name, Margin = new Thickness(2), Padding = new Thickness(4, 0, 4, 0) };
                    button.Click += (o, a) => ToolSelected?.Invoke(tool);
                    tools.Children.Add(button);
                }
                Update();
            }
        }

        /// <summary>
        /// The tool whose marking is drawn.
        /// </summary>
        public string ToolName
        {
            get { return toolName; }
            set
            {
                toolName = value;
                Update();
            }
        }

        public void ResetZoom()
        {
            view.ResetZoom();
        }

        private void Update()
        {
            IMarking marking = null;
            sample?.Markings.TryGetValue(toolName ?? "", out marking);
            view.Show(sample?.Image, marking?.OverlayDrawing(view.DrawingContext, (v, index) => true));
        }
    }
}
