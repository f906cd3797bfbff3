// Stand-in for the Cognex Designer's IDE: documents, the main menu's actions, tool windows and the
// development mode. The Designer itself is not rebuilt: the document manager holds the current
// document and shows a registered tool window in a window of its own.
using System;
using System.Collections.Generic;
using System.Composition;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BeldeVia.Training.UI;
using Cognex.Designer.Editor.Modes;
using RalteFen.NET.UI.Interfaces;

namespace Cognex.Designer.IDE.Documents
{
    /// <summary>
    /// A document open in the IDE.
    /// </summary>
    public interface IDocument
    {
        string Path { get; }
    }

    /// <summary>
    /// The IDE's documents and tool windows.
    /// </summary>
    public interface IDocumentManager
    {
        IDocument CurrentDocument { get; }

        event EventHandler CurrentDocumentChanged;

        void ShowToolWindow(string name);
    }

    /// <summary>
    /// Holds the current document; shows the tool window a factory makes for a name.
    /// </summary>
    public class DocumentManager : IDocumentManager
    {
        private readonly Dictionary<string, Window> windows = new Dictionary<string, Window>();
        private IDocument currentDocument;

        /// <summary>
        /// Makes the tool window of a name (the exported ToolViewModelBase).
        /// </summary>
        public Func<string, FrameworkElement> ToolWindowFactory { get; set; }

        public event EventHandler CurrentDocumentChanged;

        public IDocument CurrentDocument
        {
            get { return currentDocument; }
            set
            {
                currentDocument = value;
                CurrentDocumentChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public void ShowToolWindow(string name)
        {
            if (!windows.TryGetValue(name, out var window))
            {
                window = new Window { Title = name, Content = ToolWindowFactory(name), Width = 480, Height = 600 };
                window.Closing += (o, a) => { a.Cancel = true; window.Hide(); };
                windows[name] = window;
            }
            window.Show();
            window.Activate();
        }
    }
}

namespace Cognex.Designer.IDE.MainMenu
{
    /// <summary>
    /// How a menu action shows.
    /// </summary>
    public enum ActionType
    {
        Tool,
        WithCheckbox,
    }

    /// <summary>
    /// An entry of the main menu, placed by its path ("RalteFen|Report Creator").
    /// </summary>
    public interface IMenuAction
    {
        string DisplayName { get; }
        string Path { get; }
        string ToolTip { get; }
        double Position { get; }
        ActionType ActionType { get; }

        ICommand Command { get; }
    }

    /// <summary>
    /// A menu action whose command runs OnExecute when CanExecute allows.
    /// </summary>
    public abstract class MenuActionBase : IMenuAction, ICommand
    {
        public string DisplayName { get; protected set; }
        public string Path { get; protected set; }
        public string ToolTip { get; protected set; }
        public double Position { get; protected set; }
        public ActionType ActionType { get; protected set; }

        public ICommand Command => this;

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        protected abstract void OnExecute(object obj);

        protected abstract bool CanExecute(object obj);

        bool ICommand.CanExecute(object parameter) => CanExecute(parameter);

        void ICommand.Execute(object parameter) => OnExecute(parameter);
    }
}

namespace Cognex.Designer.IDE.ToolWindows.Internal
{
    /// <summary>
    /// Exports a tool window under its name.
    /// </summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class)]
    public class ExportToolWindowAttribute : ExportAttribute
    {
        public ExportToolWindowAttribute() : base(typeof(ToolViewModelBase))
        {
        }

        public string ToolWindowName { get; set; }
    }

    /// <summary>
    /// A tool window of the IDE, told when the development mode changes.
    /// </summary>
    public class ToolViewModelBase : UserControl, INotifyPropertyChanged
    {
        public ToolViewModelBase(IDevEnvModeProvider mode)
        {
            DevEnvModeProvider = mode;
            mode.ModeChanged += OnDevEnvModeChanged;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IDevEnvModeProvider DevEnvModeProvider { get; }

        public string Title { get; set; }

        public string ContentId { get; set; }

        public bool CanHide { get; set; }

        /// <summary>
        /// The tool window is usable in design mode only.
        /// </summary>
        protected virtual void OnDevEnvModeChanged(object sender, DevEnvModeChangedEventArgs e)
        {
            IsEnabled = e.NewMode != DevEnvMode.Run;
        }

        protected void RaisePropertyChanged(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }
}

namespace Cognex.Designer.Editor.Modes
{
    public enum DevEnvMode
    {
        Unknown,
        Design,
        Run,
    }

    public class DevEnvModeChangedEventArgs : EventArgs
    {
        public DevEnvModeChangedEventArgs(DevEnvMode newMode, DevEnvMode oldMode)
        {
            NewMode = newMode;
            OldMode = oldMode;
        }

        public DevEnvMode NewMode { get; }

        public DevEnvMode OldMode { get; }
    }

    /// <summary>
    /// Whether the IDE designs or runs the project.
    /// </summary>
    public interface IDevEnvModeProvider
    {
        DevEnvMode Mode { get; }

        event EventHandler<DevEnvModeChangedEventArgs> ModeChanged;
    }

    /// <summary>
    /// The mode the user switches.
    /// </summary>
    public class DevEnvModeProvider : IDevEnvModeProvider
    {
        private DevEnvMode mode = DevEnvMode.Design;

        public event EventHandler<DevEnvModeChangedEventArgs> ModeChanged;

        public DevEnvMode Mode
        {
            get { return mode; }
            set
            {
                var old = mode;
                mode = value;
                ModeChanged?.Invoke(this, new DevEnvModeChangedEventArgs(value, old));
            }
        }
    }
}

namespace Cognex.Designer.DeepLearning.IDE.Internal.Document
{
    /// <summary>
    /// The editor of a deep-learning block: its database's explorer and viewer.
    /// </summary>
    public interface IDeepLearningBlockEditor : Cognex.Designer.IDE.Documents.IDocument
    {
        IDatabaseExplorer DatabaseExplorer { get; }

        IViewer Viewer { get; }
    }

    /// <summary>
    /// The documents of deep-learning blocks.
    /// </summary>
    public static class DeepLearningBlockDocumentProvider
    {
        /// <summary>
        /// The path of the document that edits the whole database rather than a block.
        /// </summary>
        public const string DatabasePath = "DeepLearning/Database";
    }
}

namespace Cognex.Designer.DeepLearning.IDE.Internal.Tooling.WorkspaceExplorer
{
    /// <summary>
    /// The editor of one tool's block: the tool's database in an explorer beside a viewer, as the
    /// training GUI shows it.
    /// </summary>
    public class BlockEditor : DockPanel, Cognex.Designer.DeepLearning.IDE.Internal.Document.IDeepLearningBlockEditor
    {
        private readonly DatabaseExplorer explorer = new DatabaseExplorer();
        private readonly Viewer viewer = new Viewer();

        public BlockEditor(BeldeVia.Training.ITool tool)
        {
            Path = "DeepLearning/" + tool.Name;
            explorer.DataContext = new BeldeVia.Training.UI.ViewModels.DatabaseExplorerViewModel(tool.Database, tool.RecentFilters);
            viewer.DataContext = new BeldeVia.Training.UI.ViewModels.ViewerViewModel(tool.Database) { DisplayChannelFormat = tool.Parameters.ChannelFormat };
            SetDock(explorer, Dock.Left);
            Children.Add(explorer);
            Children.Add(viewer);
        }

        public string Path { get; }

        public IDatabaseExplorer DatabaseExplorer => explorer;

        public IViewer Viewer => viewer;
    }
}
