/*
 * A tool window that follows the IDE's current document and keeps a deep learning block editor
 * only while one is active and it is not the database document. Its Create Report command, also
 * bound to Ctrl+R, can run only while that editor is set. The command asks for an HTML file path
 * and picks a channel format. It then has the embedded report control write the report from the
 * editor's tool database and filter, and opens the saved file.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Composition;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using Cognex.Designer.DeepLearning.IDE.Internal.Document;
using Cognex.Designer.DeepLearning.IDE.Internal.Tooling.WorkspaceExplorer;
using Cognex.Designer.Editor.Modes;
using Cognex.Designer.IDE.Documents;
using Cognex.Designer.IDE.ToolWindows.Internal;
using Cognex.Designer.UI.Utils;
using Cognex.ServiceLocator;
using Microsoft.Win32;
using PluginResources.ReportCreator;
using BeldeVia;
using Exception = System.Exception;
using BeldeVia.Training;
using BeldeVia.Training.UI;

namespace Cognex.Designer.DeepLearning.IDE.Plugins
{
    /// <summary>
    /// Interaction logic for ReportCreator.xaml
    /// </summary>
    [ExportToolWindow(ToolWindowName = ToolName)]
    public partial class ReportCreator : ToolViewModelBase
    {
        /// <summary>
        /// Serves as the exported tool window name and as the window's title, name, tooltip,
        /// content id and error caption.
        /// </summary>
        public const string ToolName = "ReportCreator";
        private IDeepLearningBlockEditor blockEditor;
        public IDeepLearningBlockEditor BlockEditor
        {
            get
            {
                return blockEditor;
            }
            private set
            {
                // DataContext is this object, so the notification refreshes XAML bindings and the
                // command's enabled state.
                blockEditor = value; RaisePropertyChanged(nameof(BlockEditor));
            }
        }

        private void DeInitialize()
        {
        }

        [ImportingConstructor]
        public ReportCreator(IDevEnvModeProvider mode) : base(mode)
        {
            InitializeComponent();
            // Lets XAML bindings resolve against this object's own properties, such as
            // BlockEditor.
            DataContext = this;
            // CanExecute is false while BlockEditor is null, so the command cannot reach
            // CreateReport without an editor.
            CommandBindings.Add(new SaveCommandBinding(
                ReportCommands.CreateReport,
                (o, e) =>
                {
                    CreateReport();
                },
                (o, e) => { e.CanExecute = BlockEditor != null; }));

            // Picks up a document that is already open, because CurrentDocumentChanged only
            // reports later changes.
            var docManager = Locator.Current.GetInstance<IDocumentManager>();
            if (docManager.CurrentDocument is IDeepLearningBlockEditor)
            {
                BlockEditor = docManager.CurrentDocument as IDeepLearningBlockEditor;
            }

            docManager.CurrentDocumentChanged += currentDocumentChanged;
            this.Title = ToolName;
            this.Name = ToolName;
            this.ToolTip = ToolName;
            this.ContentId = ToolName;
            this.CanHide = true;
        }

        void currentDocumentChanged(object sender, EventArgs e)
        {
            // Any other document type, or the block document at DatabasePath, clears the editor
            // and so disables the command.
            if (! ((sender as IDocumentManager).CurrentDocument is IDeepLearningBlockEditor) ||  (sender as IDocumentManager).CurrentDocument.Path == DeepLearningBlockDocumentProvider.DatabasePath)
            {
                BlockEditor = null;
                return;
            }
            
            BlockEditor = (sender as IDocumentManager).CurrentDocument as IDeepLearningBlockEditor;
        }
        public void CreateReport()
        {
            var explorer = BlockEditor.DatabaseExplorer;
            var viewer = BlockEditor.Viewer;
            var tooldatabase = explorer.Database as IToolDatabase;
            var filter = explorer.Filter;

            // The default name joins workspace and tool, e.g. "Workspace1 - Tool1".
            var dialog = new SaveFileDialog
            {
                Title = PluginResources.ReportCreator.Resources.CreateDatabaseReport,
                Filter = "HTML|*.html",
                FileName = string.Format("{0} - {1}", tooldatabase.Stream.Workspace.DisplayName,
                    tooldatabase.Tool.Name)
            };
            // ShowDialog returns a nullable bool; cancelling gives false, and nothing is written.
            if (dialog.ShowDialog() == false)
                return;

            // The viewer's display format wins; the tool's configured format is used when it is
            // null or empty.
            var channelFormat = viewer.DisplayChannelFormat;
            if (string.IsNullOrEmpty(channelFormat))
                channelFormat = tooldatabase.Tool.Parameters.ChannelFormat;

            // A default token can never be cancelled, so the report runs to completion or throws.
            CancellationToken ct = new CancellationToken();
            try
            {
                this.ReportCreatorControl.CreateReport(dialog.FileName, tooldatabase, filter, channelFormat, ct);

                // Opens the saved HTML with the shell's default handler for that file type.
                Process.Start(dialog.FileName);
            }
            catch (Exception ex)
            {
                // Failures from writing or opening the report are shown to the user instead of
                // propagating.
                MessageBoxHelper.ShowException(ToolName, ex);
            }
        }
    }

    /// <summary>
    /// The report creator's command: its localized name and description, and Ctrl+R.
    /// </summary>
    public static class ReportCommands
    {
        private static void RegisterInputGesture(RoutedCommand command, InputGesture gesture)
        {
            // Clearing first leaves the command with exactly one gesture.
            command.InputGestures.Clear();
            command.InputGestures.Add(gesture);
        }

        static ReportCommands()
        {
            // Static field initializers run before this body, so CreateReport already exists here.
            RegisterInputGesture(CreateReport, new KeyGesture(Key.R, ModifierKeys.Control));
        }

        public static readonly RoutedUICommand CreateReport = new RoutedUICommand(
            PluginResources.ReportCreator.Resources.CreateReport,
            PluginResources.ReportCreator.Resources.CreatesAReport,
            typeof(ReportCommands));
    }
}
