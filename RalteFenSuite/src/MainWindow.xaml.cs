/*
 * Builds the main application window and wires its child controls together. The window is its own
 * data context. Tool selection in the tool chain rebuilds the viewer, explorer, overview and
 * parameter view models, and each property setter cleans up the model it replaces. Command
 * bindings handle production and full-screen mode, help, logs and plugins. Dropped image files,
 * pipe-server arguments and workspace exports to a runtime server also pass through here. A
 * background task polls the control's log every 60 seconds for warnings and either prompts the
 * user once or raises NewWarningsAvailable; StopPollingLogs ends it through the shared token
 * source.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Contexts;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Xml;
using GalaSoft.MvvmLight.Messaging;
using RalteFen.NET.UI.Interfaces;
using BeldeVia.Common;
using BeldeVia.Common.Utilities;
using BeldeVia.Runtime.Remote.Client.Http;
using BeldeVia.UI;
using BeldeVia.UI.Contract;
using BeldeVia.UI.ViewModels;
using BeldeVia.UI.Windows.Controls;
using BeldeVia.Training.GUI.Properties;
using BeldeVia.Training.UI;
using BeldeVia.Training.UI.ViewModels;
using FilterRequestHandler = BeldeVia.Training.UI.FilterRequestHandler;
using IWorkspace = BeldeVia.IWorkspace;
using RunMode = BeldeVia.RunMode;
using ToolSelectedHandler = BeldeVia.Training.UI.ToolSelectedHandler;
using WorkspaceSelectedHandler = BeldeVia.Training.UI.WorkspaceSelectedHandler;

namespace BeldeVia.Training.GUI
{
    /// <summary>
    ///    Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, IMainWindow, INotifyPropertyChanged, IShowNewFeatureGraphicsProvider
    {
        public MainWindow()
        {
            InitializeComponent();

            // The window is its own data context, so the XAML binds directly to the view-model and
            // mode properties declared below and gets updates through PropertyChanged.
            this.DataContext = this;

            PluginManager = new PluginManager(this);

            workspaceBrowser.StatusItemContainer = statusBar.Items;
            // The overview hands a filter straight to the current explorer view model. Because the
            // lambda reads the property each time, it reaches whichever model the latest tool
            // selection created.
            databaseOverview.FilterRequested +=
                (filter) => DatabaseExplorerViewModel.Filter = filter;

            // Other components add or remove status-bar elements by sending messages, so they
            // never need a reference to this window.
            Messenger.Default.Register<AddToStatusbarMessage>(this,
                (s) => statusBar.Items.Add(s.Element));

            Messenger.Default.Register<RemoveFromStatusbarMessage>(this,
                (s) => statusBar.Items.Remove(s.Element));

            // A new workspace replaces the tool chain's workspace and clears the shown sample.
            // Only a non-null selection collapses the browser expander, so clearing the workspace
            // leaves the browser open.
            workspaceBrowser.WorkspaceSelected += (workspace) =>
            {
                toolChain.Workspace = workspace;
                if (workspace != null)
                {
                    Dispatcher.Invoke(() => workspaceBrowserExpander.IsExpanded = false);
                }
                sampleViewer.Sample = null;
            };

            toolChain.ToolSelected += (tool) =>
            {
                // The tool's own database is preferred, with the stream's database as fallback.
                // For example, with no tool selected, the stream's database feeds three factories
                // and the parameters factory receives null.
                var database = tool?.Database ?? toolChain.Stream?.Database;

                // Each assignment goes through a property setter that cleans up the model being
                // replaced, so fresh instances from the service locator do not pile up
                // subscriptions.
                ViewerViewModel = ServiceLocator.Instance.GetNewInstance<IViewerViewModelFactory>().Create(database);
                DatabaseExplorerViewModel = ServiceLocator.Instance.GetNewInstance<IDatabaseExplorerViewModelFactory>().Create(database, tool?.RecentFilters);
                DatabaseOverviewViewModel = ServiceLocator.Instance.GetNewInstance<IDatabaseOverviewViewModelFactory>().Create(database);
                ToolParametersViewModel = ServiceLocator.Instance.GetNewInstance<IToolParametersViewModelFactory>().Create(tool);

                if (tool != null)
                    sampleViewer.ToolName = tool.Name;
            };

            // select the tool in the tool chain
            // when someone clicks on the result panel
            sampleViewer.ToolSelected += (tool) =>
            {
                // The clicked result is matched by name against every descendant of the stream's
                // tool tree. First takes the earliest match when names repeat.
                var runtimetool = toolChain.Stream.Tools.Descendants.First(i => i.Name == tool.Name);
                toolChain.Tool = runtimetool;
            };

            // switch to fullscreen mode when we keep touching
            // the tool chain (for 1 second)

            System.Timers.Timer FullscreenTimer = null;

            // In production mode, pressing on the tool chain starts a one-second timer, and
            // releasing it first (the handler below) stops and drops that timer. The captured
            // local variable is shared by both handlers, so only the newest timer can toggle full
            // screen.
            toolChain.PreviewMouseLeftButtonDown += delegate (object o, System.Windows.Input.MouseButtonEventArgs e)
            {
                if (IsProductionMode)
                {
                    FullscreenTimer = new System.Timers.Timer();
                    FullscreenTimer.Start();
                    FullscreenTimer.Interval = 1000;
                    FullscreenTimer.Elapsed += delegate (object o2, System.Timers.ElapsedEventArgs a2)
                    {
                        // System.Timers.Timer raises Elapsed on a pool thread. The toggle is
                        // marshalled to the dispatcher so window properties change on the UI
                        // thread.
                        toolChain.Dispatcher.Invoke(new Action(() =>
                        {
                            if (FullscreenTimer != o2) // released (or pressed anew) before this queued call ran
                                return;
                            FullscreenTimer.Stop();
                            FullscreenTimer = null;
                            if (IsProductionMode) // second check on the current mode is needed, because when resetting the runtime tool (different Stream) the sampleviewer is reset, which resets the mode
                                IsFullScreen = !IsFullScreen;
                        }));
                    };
                }
            };

            toolChain.PreviewMouseLeftButtonUp += delegate (object o, System.Windows.Input.MouseButtonEventArgs e)
            {
                if (FullscreenTimer != null)
                {
                    FullscreenTimer.Stop();
                    FullscreenTimer = null;
                }
            };

            // The browser starts from the server address last saved in settings; a successful
            // export updates it below.
            workspaceBrowser.DefaultServerAddress = Settings.Default.RuntimeServerAddress.AbsoluteUri;
            workspaceBrowser.ExportToService = ExportToService;
            // Remote export is enabled when the dongle reports either of the two product codes.
            workspaceBrowser.IsRemoteLicensed = Dongle.Instance.TestRalteFenProductCode(Dongle.ProductCode.RalteFenSuite) || Dongle.Instance.TestRalteFenProductCode(Dongle.ProductCode.RemoteClient);

            // command bindings
            this.CommandBindings.Add(new SaveCommandBinding(Commands.ToggleProductionMode,
                (o, e) => IsProductionMode = !IsProductionMode,
                (o, e) => e.CanExecute = (ToolChain.Workspace != null && ToolChain.Stream != null && ToolChain.Stream.IsReady) || IsProductionMode));

            // Reset zoom applies to both the main viewer and the sample viewer.
            CommandBindings.Add(new SaveCommandBinding(Commands.ResetZoom,
                (o, e) =>
                {
                    viewer.ResetZoom();
                    sampleViewer.ResetZoom();
                },
                (o, e) => e.CanExecute = true));

            this.CommandBindings.Add(new SaveCommandBinding(Commands.ToggleFullScreen,
                (o, e) => IsFullScreen = !IsFullScreen,
                (o, e) => e.CanExecute = true));

            this.CommandBindings.Add(new SaveCommandBinding(Commands.Exit,
                (o, e) => this.Close(),
                (o, e) => e.CanExecute = true));

            this.CommandBindings.Add(new SaveCommandBinding(Commands.ManagePlugins,
                (o, e) =>
                {
                    PluginManager.Show();
                    PluginManager.Activate();
                },
                (o, e) => e.CanExecute = true));

            this.CommandBindings.Add(new SaveCommandBinding(Commands.Documentation,
                (o, e) =>
                {
                    string path = "";
                    // Chinese UI cultures get the "zh" documentation folder, and every other
                    // culture gets the default folder. Both paths are built under the root
                    // returned by the helper.
                    if (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "zh")
                    {
                        path = Path.Combine(Helper.GetRalteFenRootEnvironnementVariable(), "Docs", "zh", "RalteFenSuite", "Default.htm");
                    }
                    else
                    {
                        path = Path.Combine(Helper.GetRalteFenRootEnvironnementVariable(), "Docs", "RalteFenSuite", "Default.htm");
                    }

                    // A missing help file shows an error box instead of passing a nonexistent path
                    // to Process.Start.
                    if (!File.Exists(path))
                    {
                        System.Windows.MessageBox.Show(Properties.Resources.ErrorDocumentationNotFound, Properties.Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                        return;
                    }

                    Process.Start(path);
                },
                (o, e) => e.CanExecute = true));

            this.CommandBindings.Add(new SaveCommandBinding(Commands.Support,
                (o, e) => Process.Start(Settings.Default.SupportURI),
                (o, e) => e.CanExecute = true));

            this.CommandBindings.Add(new SaveCommandBinding(Commands.LogMessages,
                (o, e) =>
                {
                    var window = new Window
                    {
                        Title = Properties.Resources.LogMessages,
                        Width = 550,
                        Height = 500,
                        Content = new LogViewer
                        {
                            Control = workspaceBrowser.Control,
                            Level = e.Parameter is string ? int.Parse(e.Parameter as string) : 0,
                        }
                    };
                    window.Show();
                    // Opening the log counts as having seen the warnings, so the indicator is
                    // cleared.
                    NewWarningsAvailable = false;
                },
                (o, e) => e.CanExecute = true));

            // The new warnings: the log at its warnings level, which clears the flag.
            this.CommandBindings.Add(new SaveCommandBinding(Commands.LogWarnMessages,
                (o, e) => Commands.LogMessages.Execute("1", this),
                (o, e) => e.CanExecute = true));

            this.CommandBindings.Add(new SaveCommandBinding(Commands.About,
                (o, e) =>
                {
                    var about = new AboutDialog();
                    about.Owner = this;
                    about.DataContext = workspaceBrowser.Control;
                    about.ShowDialog();
                },
                (o, e) => e.CanExecute = true));

            // register workspace browser commands
            this.CommandBindings.AddRange(workspaceBrowser.CommandBindings);

            // register toolchain commands
            this.CommandBindings.AddRange(toolChain.CommandBindings);


            // Enter and over share one check so the cursor feedback stays the same while dragging
            // across the sample viewer.
            sampleViewer.DragEnter += CheckDrop;
            sampleViewer.DragOver += CheckDrop;
            sampleViewer.Drop += DoDrop;

            // Lines arriving on the pipe are handled on the UI thread, because HandleArg touches
            // window state and shows message boxes.
            PipeServer = new PipeServer(pipeLine =>
            {
                Dispatcher.Invoke(() =>
                    HandleArg(pipeLine));
            });

            // The keys are the culture codes that SwitchLanguage stores in settings, and the
            // values are each culture's native display name.
            AvailableLanguages = new Dictionary<string, string>()
            {
                { "en", CultureInfo.GetCultureInfo("en").NativeName },
                { "de", CultureInfo.GetCultureInfo("de").NativeName },
                { "fr", CultureInfo.GetCultureInfo("fr").NativeName }
            };

            Loaded += (sender, args) =>
            {
                // The window offers itself as the new-feature graphics provider only after
                // loading, and it withdraws when closing, so the service locator never hands out a
                // closed window.
                ServiceLocator.Instance.Register<IShowNewFeatureGraphicsProvider>(() => this);
            };

            Closing += (sender, args) =>
            {
                ServiceLocator.Instance.Unregister<IShowNewFeatureGraphicsProvider>();
            };

            ToggleNewFeatureGraphics = new RelayCommand(() => ShowNewFeatureGraphics = !ShowNewFeatureGraphics);
        }

        /// <summary>
        /// Runs inside a progress control that is shown in a temporary status-bar item. Any failure
        /// is reported in a message box marshalled to the dispatcher, and the finally block always
        /// removes the item.
        /// </summary>
        private void ExportToService(IWorkspace workspace, string address, string exportedWorkspaceDisplayName)
        {
            var statusBarItem = new StatusBarItem();
            workspaceBrowser.StatusItemContainer.Add(statusBarItem);
            statusBarItem.Content = new ProgressControl(progressControl =>
            {
                try
                {
                    progressControl.Description = Properties.Resources.ExportingRuntimeWorkspace + " - " + exportedWorkspaceDisplayName;

                    using (var client = new HttpControl(BeldeVia.UI.WpfImage.Factory))
                    {
                        client.Connect(address);
                        var operationAborted = false;
                        // Existing runtime workspaces are matched by display name. On confirmation
                        // the old one is removed by its unique name before the export is added;
                        // otherwise the export is skipped.
                        var workspaceName = client.Workspaces.FirstOrDefault(runtimeWorkspace => runtimeWorkspace.DisplayName == exportedWorkspaceDisplayName);
                        if (workspaceName != null)
                        {
                            var result = System.Windows.MessageBox.Show(Properties.Resources.WorkspaceNameAlreadyExists, Properties.Resources.OverrideWorkspace, MessageBoxButton.YesNo, MessageBoxImage.Question);
                            if (result == MessageBoxResult.Yes)
                                client.Workspaces.Remove(workspaceName.UniqueName);
                            else
                                operationAborted = true;
                        }

                        if (!operationAborted)
                            client.Workspaces.Add(exportedWorkspaceDisplayName, workspace.ExportRuntimeWorkspace());
                    }

                    // The address is saved even when the user declined to overwrite, because only
                    // an exception skips these lines.
                    Settings.Default.RuntimeServerAddress = new Uri(address);
                    workspaceBrowser.DefaultServerAddress = Settings.Default.RuntimeServerAddress.AbsoluteUri;
                }
                catch (Exception exc)
                {
                    // Show the error message on the main thread
                    Dispatcher.Invoke(() => System.Windows.MessageBox.Show(Window.GetWindow(this), Properties.Resources.FailedToExportWorkspaceInService + " " + exc.Message, Properties.Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error));
                }
                finally
                {
                    Dispatcher.Invoke(() =>
                    {
                        workspaceBrowser.StatusItemContainer.Remove(statusBarItem);
                        workspaceBrowser.AutoSizeColumns();
                    });
                }
            });
        }

        /// <summary>
        /// Full screen is inferred from WindowStyle alone, so any borderless style reads as full
        /// screen. Leaving full screen restores a single border and the normal window state.
        /// </summary>
        public bool IsFullScreen
        {
            get
            {
                return this.WindowStyle == WindowStyle.None;
            }
            set
            {
                if (value == true)
                {
                    this.WindowStyle = WindowStyle.None;
                    this.WindowState = WindowState.Maximized;
                }
                else
                {
                    this.WindowStyle = WindowStyle.SingleBorderWindow;
                    this.WindowState = WindowState.Normal;
                }

                this.RaisePropertyChanged("IsFullScreen");
            }
        }

        public string CurrentLanguage
        {
            get
            {
                return Settings.Default.Culture;
            }
            set
            {

            }
        }

        /// <summary>
        /// Starts true. The setter notifies only on a real change, both through PropertyChanged for
        /// bindings and through a messenger broadcast for listeners outside this window.
        /// </summary>
        private bool _ShowNewFeatureGraphics = true;
        public bool ShowNewFeatureGraphics
        {
            get { return _ShowNewFeatureGraphics; }
            set
            {
                if (_ShowNewFeatureGraphics != value)
                {
                    _ShowNewFeatureGraphics = value;
                    RaisePropertyChanged(nameof(ShowNewFeatureGraphics));
                    Messenger.Default.Send(new ShowNewFeatureGraphicsChangedMessage(_ShowNewFeatureGraphics));
                }
            }
        }

        public IRelayCommand ToggleNewFeatureGraphics { get; }

        private void CheckDrop(object sender, DragEventArgs e)
        {
            // Only the first dropped file is checked. Its extension is compared case-insensitively
            // against the listed image types.
            var data = (IEnumerable<string>)e.Data.GetData(DataFormats.FileDrop);
            if (data != null)
            {
                var file = new FileInfo(data.First());

                if (file.Extension.ToLower() != ".png" && file.Extension.ToLower() != ".bmp" && file.Extension.ToLower() != ".jpg"
                    && file.Extension.ToLower() != ".jpeg" && file.Extension.ToLower() != ".tif" && file.Extension.ToLower() != ".tiff"
                    && file.Extension.ToLower() != ".gif")
                {
                    e.Effects = DragDropEffects.None;
                }
                else
                    e.Effects = toolChain.Stream == null ? DragDropEffects.None : DragDropEffects.All;
            }
            e.Handled = true;
        }

        private void DoDrop(object sender, DragEventArgs e)
        {
            var data = (IEnumerable<string>)e.Data.GetData(DataFormats.FileDrop);

            try
            {
                // Loading and processing failures alike end in an error box rather than
                // propagating out of the drop handler.
                WpfImage image = new WpfImage(data.First());

                sampleViewer.Sample = toolChain.Stream.Process(image);
            }
            catch (Exception exc)
            {
                System.Windows.MessageBox.Show(this, exc.Message, Properties.Resources.Error_FailedToLoadImage, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        private void SwitchLanguage(object sender, RoutedEventArgs e)
        {
            var loc = (e.Source as MenuItem).Header.ToString();
            // Takes the text between the first character and the first comma. For example, a
            // header of "[de, Deutsch]" yields "de".
            var lng = loc.Substring(1, loc.IndexOf(',') - 1);
            if (lng == Settings.Default.Culture) return;

            MessageBoxResult result = System.Windows.MessageBox.Show(global::BeldeVia.Training.GUI.Properties.Resources.Startup_LanguageTooltip, global::BeldeVia.Training.GUI.Properties.Resources.Generic_Language, MessageBoxButton.OKCancel);

            if (result == MessageBoxResult.Cancel)
            {
                return;
            }

            // The chosen culture is saved and the window closes. The new language takes effect on
            // the next start, as the confirmation prompt explains first.
            Settings.Default.Culture = lng;
            Settings.Default.Save();
            this.Close();
        }

        private void RaisePropertyChanged(string prop)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public PluginManager PluginManager { get; private set; }
        public PipeServer PipeServer { get; private set; }
        public IWorkspaceBrowser WorkspaceBrowser { get { return workspaceBrowser; } }
        public IViewer Viewer { get { return viewer; } }

        private IViewerViewModel viewerViewModel;
        public IViewerViewModel ViewerViewModel
        {
            get { return viewerViewModel; }
            set
            {
                // The outgoing model is cleaned up before the field is overwritten, which releases
                // its registrations.
                ViewerViewModel?.Cleanup();
                viewerViewModel = value;
                RaisePropertyChanged(nameof(ViewerViewModel));
            }
        }

        public ISampleViewer SampleViewer { get { return sampleViewer; } }
        public IToolChain ToolChain { get { return toolChain; } }
        public IDatabaseExplorer DatabaseExplorer { get { return databaseExplorer; } }

        private IDatabaseExplorerViewModel databaseExplorerViewModel;
        public IDatabaseExplorerViewModel DatabaseExplorerViewModel
        {
            get { return databaseExplorerViewModel; }
            set
            {
                // The selected view carries over only when the old and new models share the same
                // stream. Otherwise the new model keeps its own default view.
                ViewKey view = null;
                if (DatabaseExplorerViewModel?.Database.Stream == value?.Database.Stream)
                    view = DatabaseExplorerViewModel?.SelectedView;

                ((GalaSoft.MvvmLight.ICleanup)DatabaseExplorerViewModel)?.Cleanup();
                databaseExplorerViewModel = value;
                RaisePropertyChanged(nameof(DatabaseExplorerViewModel));
                // The view is restored after notifying, so it is applied to the model the bindings
                // now point at.
                if (DatabaseExplorerViewModel != null && view != null)
                    DatabaseExplorerViewModel.SelectedView = view;
            }
        }

        private IToolParametersViewModel toolParametersViewModel;
        public IToolParametersViewModel ToolParametersViewModel
        {
            get { return toolParametersViewModel; }
            set
            {
                ((GalaSoft.MvvmLight.ICleanup)ToolParametersViewModel)?.Cleanup();
                toolParametersViewModel = value;
                RaisePropertyChanged(nameof(ToolParametersViewModel));
            }
        }

        public IDatabaseOverview DatabaseOverview { get { return databaseOverview; } }

        private IDatabaseOverviewViewModel _DatabaseOverviewViewModel;
        public IDatabaseOverviewViewModel DatabaseOverviewViewModel
        {
            get { return _DatabaseOverviewViewModel; }
            set
            {
                ((GalaSoft.MvvmLight.ICleanup)DatabaseOverviewViewModel)?.Cleanup();
                _DatabaseOverviewViewModel = value;
                RaisePropertyChanged(nameof(DatabaseOverviewViewModel));
            }
        }

        /// <summary>
        /// Production mode is the tool chain's Run mode, not a stored flag. Switching to training
        /// clears the shown sample.
        /// </summary>
        public bool IsProductionMode
        {
            get { return toolChain.Mode == ToolChainMode.Run; }
            set
            {
                toolChain.Mode = value ?
                    ToolChainMode.Run : ToolChainMode.Training;

                // Any value that leaves the tool chain in Training mode clears the sample viewer.
                if (toolChain.Mode == ToolChainMode.Training)
                    SampleViewer.Sample = null;
            }
        }

        private void FocusWindow()
        {
            // Each step is needed for a different window state: hidden, minimized and behind other
            // windows.
            if (!IsVisible)
            {
                //when the window is hidden use the Show function or it won't get restored when focused
                Show();
            }
            if (this.WindowState == WindowState.Minimized)
            {
                this.WindowState = WindowState.Normal;
            }
            this.Activate();

            //The Window needs to be in topmost to get the focus on top. It is non topmost again because otherwise other windows would stay on top of it.
            this.Topmost = true;
            this.Topmost = false;
            this.Focus();
        }

        private void HandleArg(string arg)
        {
            // Workspace archives are imported through the browser after bringing the window
            // forward. Import errors are shown in a message box instead of being thrown back to
            // the pipe or command line.
            if (arg.EndsWith(".vwsa"))
            {
                try
                {
                    FocusWindow();
                    ((BeldeVia.Training.UI.WorkspaceBrowser)WorkspaceBrowser).ImportWorkspace(arg);
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message, Properties.Resources.ImportTool, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            else if (arg.EndsWith(".vlicu"))
            {

                try
                {
                    // The whole license update file is read as text and passed to the control's
                    // license in one call.
                    using (var stream = new StreamReader(arg))
                    {
                        workspaceBrowser.Control.License.ApplyUpdate(stream.ReadToEnd());
                    }

                    System.Windows.MessageBox.Show(Window.GetWindow(this), global::BeldeVia.Training.UI.Properties.Resources.Generic_LicenseSuccess, global::BeldeVia.Training.UI.Properties.Resources.About_LoadLicense, MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(Window.GetWindow(this), ex.Message, global::BeldeVia.Training.UI.Properties.Resources.About_LoadLicense, MessageBoxButton.OK, MessageBoxImage.Error);
                }

            }
            else if (arg.Contains(".vrta") || arg.Contains(".vbta") || arg.Contains(".vgta"))
            {
                System.Windows.MessageBox.Show(Properties.Resources.PleaseUseToolImportDirectlyFromTheGUI);
            }

            else if (arg == "exit")
            {
                Close();
            }
        }

        /// <summary>
        /// Arguments are handled in order, one at a time.
        /// </summary>
        public void HandleArgs(string[] args)
        {
            foreach (var arg in args)
                HandleArg(arg);
        }

        public System.Windows.Controls.Menu MainMenu
        { get { return mainMenu; } }
        public System.Windows.Controls.Primitives.StatusBar StatusBar
        {
            get { return statusBar; }
        }

        /// <summary>
        /// Guarded by logMut because the polling task writes the flag from a background thread
        /// while bindings read it on the UI thread.
        /// </summary>
        private bool logNeedsDisplay = false;
        private object logMut = new object();

        public bool NewWarningsAvailable
        {
            get
            {
                lock (logMut)
                    return logNeedsDisplay;
            }
            private set
            {
                lock (logMut)
                {
                    this.logNeedsDisplay = value;
                    // The change event is raised inside the lock, so a handler runs before another
                    // thread can change the flag again.
                    RaisePropertyChanged(nameof(NewWarningsAvailable));
                }
            }
        }

        public Dictionary<string, string> AvailableLanguages { get; private set; }

        /// <summary>
        /// Shared by PollLogs and StopPollingLogs. After Cancel, the loop exits at its next check
        /// or during its 60-second wait.
        /// </summary>
        CancellationTokenSource TokenSource = new CancellationTokenSource();

        public void StopPollingLogs()
        {
            this.TokenSource.Cancel();
        }

        /// <summary>
        /// Each pass reads the control's log XML and looks for level-1 records newer than the last
        /// one reported. Only the first such record in document order is reported, and the pass
        /// then stops scanning.
        /// </summary>
        public void PollLogs()
        {
            CancellationToken ct = TokenSource.Token;
            Task.Run(() =>
            {
                bool firstTime = true;
                DateTime? lastErrorTime = null;
                do
                {
                    if (ct.IsCancellationRequested)
                        break;
                    if (this.workspaceBrowser != null && this.workspaceBrowser.Control != null)
                    {
                        XmlDocument xml = this.workspaceBrowser.Control.LogMessages;
                        // Record times are offsets from the log's start attribute. For example, a
                        // start of 10:00:00 and a time of "0:05:30" give 10:05:30.
                        DateTime start = DateTime.Parse(xml.SelectSingleNode("//log/@start").Value, CultureInfo.InvariantCulture);
                        foreach (XmlElement element in xml.SelectNodes("//rec").Cast<XmlElement>())
                        {
                            if (int.Parse(element.GetAttribute("level")) != 1)
                                continue;
                            string[] values = element.GetAttribute("time").Split(':');
                            DateTime myTime = start + new TimeSpan(
                                int.Parse(values[0]),
                                int.Parse(values[1]),
                                int.Parse(values[2]));
                            if (lastErrorTime == null || myTime > lastErrorTime)
                            {
                                // A new warning found on the first pass prompts the user to open
                                // the log at level 1. Later passes only raise the indicator, which
                                // LogMessages clears.
                                if (firstTime)
                                    this.Dispatcher.Invoke(() =>
                                    {
                                        if (System.Windows.MessageBox.Show(this,
                                            global::BeldeVia.Training.GUI.Properties.Resources.StartupLogMessages_Message,
                                            global::BeldeVia.Training.GUI.Properties.Resources.StartupLogMessages_Caption, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                                            Commands.LogMessages.Execute("1", null);
                                    });
                                else
                                    NewWarningsAvailable = true;
                                // The reported time becomes the threshold, so the next pass only
                                // reacts to records later than this one.
                                lastErrorTime = myTime;
                                break;
                            }
                        }
                    }
                    // After the first pass, warnings never prompt again, even when the first pass
                    // found none.
                    firstTime = false;
                } while (!ct.WaitHandle.WaitOne(TimeSpan.FromSeconds(60)));
            }, TokenSource.Token);
        }
    }
}
