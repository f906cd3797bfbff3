using System.Linq;
using System.Windows.Controls;
using RalteFen.NET.UI.Interfaces;

namespace BeldeVia.Training.UI
{
    /// <summary>
    /// The selected workspace's stream and its tools; selecting a tool raises ToolSelected.
    /// </summary>
    public partial class ToolChain : IToolChain
    {
        private IWorkspace workspace;
        private ToolChainMode mode;

        public ToolChain()
        {
            InitializeComponent();
        }

        public event ToolSelectedHandler ToolSelected;

        /// <summary>
        /// The workspace whose first stream is shown; null shows nothing.
        /// </summary>
        public IWorkspace Workspace
        {
            get { return workspace; }
            set
            {
                workspace = value;
                Stream = value?.IsOpen == true ? value.Streams.FirstOrDefault() : null;
                header.Text = value == null ? "" : value.DisplayName + (Stream == null ? "" : " / " + Stream.Name);
                tools.ItemsSource = Stream?.Tools.Descendants.ToList();
                Tool = null;
                // No tool selected means the stream's own database; with no stream, none.
                ToolSelected?.Invoke(null);
            }
        }

        public IStream Stream { get; private set; }

        public ITool Tool
        {
            get { return tools.SelectedItem as ITool; }
            set { tools.SelectedItem = value; }
        }

        /// <summary>
        /// Training: the tools' databases are worked on; Run: images are processed (production mode).
        /// </summary>
        public ToolChainMode Mode
        {
            get { return mode; }
            set
            {
                mode = value;
                modeText.Text = value.ToString();
            }
        }

        private void ToolsSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ToolSelected?.Invoke(Tool);
        }
    }
}
