/*
 * Builds a minimal host window that gives the plug-ins and controls the services they expect, then
 * runs it. Main creates local training and runtime controls under a temp directory, opens or adds
 * the "Example" workspace from the embedded archive, and writes the same archive to disk for a
 * deployed sub task. It registers the document manager and the Runtime object with the locator,
 * composes the plug-in assemblies with System.Composition while exporting the document manager and
 * mode provider, and turns the exported menu actions into menu items. The record control is handed
 * the sub task only after the window has loaded.
 */
using System;
using System.Collections.Generic;
using System.Composition;
using System.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using BeldeVia;
using BeldeVia.VisionPro;
using Cognex.Designer.Core;
using Cognex.Designer.DeepLearning;
using Cognex.Designer.DeepLearning.Controls.VisionPro;
using Cognex.Designer.DeepLearning.IDE.Internal.Tooling.WorkspaceExplorer;
using Cognex.Designer.DeepLearning.IDE.Plugins;
using Cognex.Designer.DeepLearning.Internal.Devices;
using Cognex.Designer.DeepLearning.VisionPro;
using Cognex.Designer.Editor.Modes;
using Cognex.Designer.IDE.Documents;
using Cognex.Designer.IDE.MainMenu;
using Cognex.Designer.IDE.ToolWindows.Internal;
using Cognex.Designer.Sequences;
using Cognex.Designer.VisionPro.Interfaces;
using Cognex.ServiceLocator;
using Cognex.VisionPro;

namespace DesignerHost
{
    /// <summary>
    /// What the Designer does for the plug-ins and controls, and no more: a training workspace on the
    /// local library, a block editor as the current document, the plug-ins composed with MEF and
    /// their menu actions in a menu, and the Designer controls placed on a page.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The archive is used twice: as the stream for a new workspace, and written to
        /// Deployed.vwsa so the sub task's archive path names an existing file. Its one tool is
        /// "Analyze", the name the block, project address and records below also use.
        /// </summary>
        private const string Archive =
            "<workspace><stream name=\"Default\">" +
            "<tool name=\"Analyze\" type=\"Red\" channel_format=\"RGB\"/>" +
            "<sample name=\"a.png\" width=\"1\" height=\"1\"><image>iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==</image>" +
            "<view tool=\"Analyze\" index=\"0\" width=\"1\" height=\"1\" train=\"true\"><label class=\"good\"/></view></sample>" +
            "</stream></workspace>";

        /// <summary>
        /// Metadata view for ExportFactory: MEF fills ToolWindowName from each tool window export's
        /// metadata, and ToolWindowFactory matches on it.
        /// </summary>
        public class ToolWindowMetadata
        {
            public string ToolWindowName { get; set; }
        }

        /// <summary>
        /// One object serves as both IRuntime and IDeploymentStatus and is registered under each
        /// interface; it always reports itself as deployed.
        /// </summary>
        private sealed class Runtime : IRuntime, IDeploymentStatus
        {
            public event EventHandler Starting;
            public event EventHandler Stopping;

            public bool IsDeployed => true;

            /// <summary>
            /// Runs or stops the project, as the Designer's run button does.
            /// </summary>
            public void Run(DevEnvModeProvider mode, bool run)
            {
                (run ? Starting : Stopping)?.Invoke(this, EventArgs.Empty);
                // The event is raised before the mode changes, so Starting handlers still see
                // Design mode and Stopping handlers still see Run mode.
                mode.Mode = run ? DevEnvMode.Run : DevEnvMode.Design;
            }
        }

        /// <summary>
        /// WPF windows and the application need a single-threaded apartment thread.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            var directory = Path.Combine(Path.GetTempPath(), "DesignerHost");
            // Training and runtime each get their own subdirectory of the temp directory, so their
            // workspaces don't mix.
            var training = new BeldeVia.Training.Local.Control(new BeldeVia.Training.Local.LibraryAccess(new BeldeVia.Training.Local.WorkspaceDirectory { Path = Path.Combine(directory, "training") }), GpuMode.SingleDevicePerTool, new List<string>(), false);
            var runtime = new BeldeVia.Runtime.Local.Control(new BeldeVia.Runtime.Local.LibraryAccess(new BeldeVia.Runtime.Local.WorkspaceDirectory { Path = Path.Combine(directory, "runtime") }), GpuMode.SingleDevicePerTool, new List<string>(), false);
            // Looks the workspace up by display name first, so a second start reuses it instead of
            // adding another one from the archive.
            var workspace = training.Workspaces.FirstOrDefault(w => w.DisplayName == "Example") ?? training.Workspaces.Add("Example", new MemoryStream(Encoding.UTF8.GetBytes(Archive)));
            workspace.Open(false);
            var archivePath = Path.Combine(directory, "Deployed.vwsa");
            File.WriteAllText(archivePath, Archive);

            // The host's services.
            var documents = new DocumentManager();
            // The mode provider is never registered with the locator; the plug-ins get it as a MEF
            // export, and the Run and Stop items pass it to Runtime.Run.
            var mode = new DevEnvModeProvider();
            var host = new Runtime();
            Locator.Current.Register<IDocumentManager>(documents);
            Locator.Current.Register<IRuntime>(host);
            Locator.Current.Register<IDeploymentStatus>(host);

            // The plug-ins, composed as the Designer composes them.
            var container = new ContainerConfiguration()
                .WithAssembly(typeof(ShowReportCreatorAction).Assembly)
                .WithAssembly(typeof(ShowViewInspectorAction).Assembly)
                .WithExport<IDocumentManager>(documents)
                .WithExport<IDevEnvModeProvider>(mode)
                .CreateContainer();
            // First throws InvalidOperationException when no tool window export carries the
            // requested name.
            documents.ToolWindowFactory = name => container.GetExports<ExportFactory<ToolViewModelBase, ToolWindowMetadata>>()
                .First(factory => factory.Metadata.ToolWindowName == name).CreateExport().Value;
            var menu = new MenuItem { Header = "RalteFen" };
            // Menu items appear in ascending Position order.
            foreach (var action in container.GetExports<IMenuAction>().OrderBy(a => a.Position))
            {
                menu.Items.Add(new MenuItem { Header = action.DisplayName, ToolTip = action.ToolTip, Command = action.Command });
            }

            // The current document: the editor of the workspace's first tool.
            var editor = new BlockEditor(workspace.Streams.First().Tools.First());
            documents.CurrentDocument = editor;

            // The Designer controls, on a deployed sub task of the same workspace.
            var subTask = new DeepLearningVisionProSubTask("Deployed", archivePath, Path.Combine(directory, "Deployed.vrws"),
                new ComputeDevice<BeldeVia.Training.IControl>(training), new ComputeDevice<BeldeVia.Runtime.IControl>(runtime));
            var block = new DeepLearningBlockBase("Analyze", subTask, new VisionProBlockBehavior());
            subTask.ChildDeepLearningBlocks.Add(block);
            // This address is the one the tweaking control's SubjectsReferences holds, so a
            // Reference made from it finds this block through Project.Find.
            Project.Add("Deployed/Analyze", block);
            var image = new CogImage8Grey(640, 480);
            // One tool record "Analyze" with one view "Analyze - View1" holding a single region
            // "Defect" with value 0.8, all on the same blank 640 by 480 image.
            subTask.OverallRecord = new CogRecord("Overall", image, new ICogRecord[]
            {
                new RedToolRecord("Analyze", image, null, new[] { new RedViewRecord("Analyze - View1", new[] { new RegionRecord("Defect", 0.8) }) }),
            });
            var tweaking = new DeployedTweaking { SubjectsReferences = new List<string> { "Deployed/Analyze" } };
            var records = new DeepLearningRecordControl();

            var tabs = new TabControl();
            tabs.Items.Add(new TabItem { Header = "Block editor", Content = editor });
            tabs.Items.Add(new TabItem { Header = "Deployed tweaking", Content = tweaking });
            tabs.Items.Add(new TabItem { Header = "Record editor", Content = records });
            var page = new DockPanel();
            var project = new MenuItem { Header = "Project" };
            var run = new MenuItem { Header = "Run" };
            run.Click += (o, a) => host.Run(mode, true);
            var stop = new MenuItem { Header = "Stop" };
            stop.Click += (o, a) => host.Run(mode, false);
            project.Items.Add(run);
            project.Items.Add(stop);
            var bar = new Menu();
            bar.Items.Add(project);
            bar.Items.Add(menu);
            DockPanel.SetDock(bar, Dock.Top);
            page.Children.Add(bar);
            page.Children.Add(tabs);
            var window = new Window { Title = "Designer host", Content = page, Width = 1024, Height = 700 };
            // Waiting for Loaded means the record control is already in the window's visual tree
            // when it reads the sub task.
            window.Loaded += (o, a) => records.InitializeRecordViewModel(subTask);
            // Run blocks until the window closes.
            new Application().Run(window);
        }
    }
}
