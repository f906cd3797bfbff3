using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BeldeVia.Training;
using BeldeVia.Training.UI;
using RalteFen.NET.UI.Interfaces;

namespace BeldeVia.UI
{
    /// <summary>
    /// Shows an image a stream processed, with the marking of the tool named ToolName; its buttons,
    /// one per tool, select that tool.
    /// </summary>
    public class SampleViewer : DockPanel, ISampleViewer
    {
        private readonly ImageView view = new ImageView();
        private readonly WrapPanel tools = new WrapPanel();
        private ISample sample;
        private string toolName;

        public SampleViewer()
        {
            SetDock(tools, Dock.Top);
            Children.Add(tools);
            Children.Add(view);
            Visibility = Visibility.Collapsed;
        }

        public event ToolSelectedHandler ToolSelected;

        /// <summary>
        /// The processed image; null hides the viewer.
        /// </summary>
        public ISample Sample
        {
            get { return sample; }
            set
            {
                sample = value;
                Visibility = value == null ? Visibility.Collapsed : Visibility.Visible;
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
