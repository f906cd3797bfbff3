using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using BeldeVia.Training;
using BeldeVia.Training.UI;
using BeldeVia.Training.UI.ViewModels;

namespace RalteFen.NET.UI.Interfaces
{
    /// <summary>
    /// The training GUI's main window, as the plug-ins see it.
    /// </summary>
    public interface IMainWindow
    {
        Menu MainMenu { get; }

        StatusBar StatusBar { get; }

        IWorkspaceBrowser WorkspaceBrowser { get; }

        IToolChain ToolChain { get; }

        IViewer Viewer { get; }

        ISampleViewer SampleViewer { get; }

        IDatabaseExplorer DatabaseExplorer { get; }

        IDatabaseOverview DatabaseOverview { get; }

        bool IsProductionMode { get; set; }
    }

    /// <summary>
    /// A plug-in of the training GUI: initialized with the main window once it is shown, and
    /// deinitialized before the window goes.
    /// </summary>
    public interface IPlugin
    {
        string Name { get; }

        void Initialize(IMainWindow mainWindow);

        void DeInitialize();
    }

    /// <summary>
    /// The panel that lists the control's workspaces.
    /// </summary>
    public interface IWorkspaceBrowser
    {
        IControl Control { get; set; }

        event WorkspaceSelectedHandler WorkspaceSelected;
    }

    /// <summary>
    /// The panel of the selected workspace's stream and tools.
    /// </summary>
    public interface IToolChain
    {
        IWorkspace Workspace { get; set; }

        IStream Stream { get; }

        ITool Tool { get; set; }

        event ToolSelectedHandler ToolSelected;
    }

    /// <summary>
    /// The panel that shows the selected view.
    /// </summary>
    public interface IViewer
    {
        /// <summary>
        /// The channel format the view is shown in; null or empty for the tool's own.
        /// </summary>
        string DisplayChannelFormat { get; }

        void ResetZoom();
    }

    /// <summary>
    /// The panel that shows a processed sample.
    /// </summary>
    public interface ISampleViewer
    {
        ISample Sample { get; set; }

        void ResetZoom();
    }

    /// <summary>
    /// The panel of a database's views under a filter.
    /// </summary>
    public interface IDatabaseExplorer
    {
        IDatabase Database { get; }

        Filter Filter { get; }

        event ViewSelectedHandler ViewSelected;
    }

    /// <summary>
    /// The panel of a database's summary.
    /// </summary>
    public interface IDatabaseOverview
    {
        event FilterRequestHandler FilterRequested;
    }
}
