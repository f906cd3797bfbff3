/*
 * Starts a WPF desktop application: it loads DLLs embedded as resources, checks the per-user
 * settings file, parses the command line, picks the UI culture and checks dongle licenses, then
 * shows a startup dialog. If every argument is a ".vwsa" file and another instance with the same
 * process name is running, the arguments are sent to it over a named pipe and this process exits.
 * Clicking Continue runs Continue on a pool thread. Continue either connects to an HTTP service
 * (ConnectToService) or loads the native library (StartLocally), stores the result in the shared
 * control field, and then ShowMainWindow builds the main window through the dispatcher.
 * Connection-monitor events drive Timeout, Recover and TimeoutHandler, which share a
 * connection-error window guarded by connectionErrorMut and two flags. The class also serves the
 * expert, Dlagen1 and preview mode state services by storing them in user settings.
 */
using BeldeVia.Common;
using BeldeVia.Common.Utilities;
using BeldeVia.Common.CommandLine;
using BeldeVia.Remote.Client;
using BeldeVia.Training.GUI.Properties;
using BeldeVia.Training.Local;
using BeldeVia.Training.Remote.Client;
using BeldeVia.Training.Remote.Client.Http;
using BeldeVia.Training.UI;
using BeldeVia.UI;
using BeldeVia.UI.ViewModels;
using BeldeVia.Training.UI.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO.Pipes;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.IO;
using System.Reflection;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.ServiceModel;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Exception = System.Exception;
using Application = System.Windows.Application;
using Message = System.Windows.MessageBox;

namespace BeldeVia.Training.GUI
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : INotifyPropertyChanged, IExpertModeStateService, IDlagen1ModeStateService, IPreviewModeStateService
    {
        #region Private Fields

        /// <summary>
        /// Starts with default options; ApplicationStartup passes this object to the parser and
        /// replaces it with the parser's result.
        /// </summary>
        private RalteFenGuiCommandLineOptions CommandLineOptions { get; set; } = new RalteFenGuiCommandLineOptions();
        /// <summary>
        /// Active back end: an HttpControl for a service or a Local.Control for the native library.
        /// Each teardown path disposes it and sets it to null, and Continue checks for null to
        /// decide whether to open the main window.
        /// </summary>
        private IControl control;
        private BeldeVia.Training.Remote.Client.LibraryAccess libraryAccess;
        /// <summary>
        /// Set once the unhandled-exception report has been shown, so later dispatcher exceptions
        /// are only marked handled and no second report opens.
        /// </summary>
        private ErrorReport errorReport;
        /// <summary>
        /// Created on its own STA thread by Timeout and closed on that thread by Recover; null
        /// whenever no connection-error window exists.
        /// </summary>
        private ConnectionErrorDialog connectionErrorWindow;
        /// <summary>
        /// Monitor object guarding connectionErrorWindow and the two flags below; waiters use
        /// Monitor.Wait on it and are woken with PulseAll.
        /// </summary>
        private object connectionErrorMut = new object();
        /// <summary>
        /// True while Timeout's thread is building the error window; Recover and TimeoutHandler
        /// wait until it is false.
        /// </summary>
        private bool connectionErrorCreatingWindows = false;
        /// <summary>
        /// True while Recover is closing the error window; Timeout and TimeoutHandler wait until it
        /// is false.
        /// </summary>
        private bool connectionErrorClosingWindows = false;
        /// <summary>
        /// Closing this dialog shuts the application down, so while a session runs it is hidden,
        /// not closed.
        /// </summary>
        private Startup startupDialog;
        private MainWindow mainWindow;
        /// <summary>
        /// Raw command-line arguments, passed to the main window once it has loaded.
        /// </summary>
        private string[] arguments;
        /// <summary>
        /// Thread that runs the error window's dispatcher loop; Recover interrupts it and clears
        /// the reference.
        /// </summary>
        private Thread timeoutConnectionThread;

        #endregion

        #region Init -> args, depency check, theme
        /// <summary>
        /// Order matters here: culture metadata first, then embedded assembly resolution, then the
        /// settings-file check, then service registration.
        /// </summary>
        private App()
        {
            // Makes every FrameworkElement default its Language to the current culture's IETF tag,
            // so bindings format numbers and dates for that culture instead of the WPF default
            // en-US.
            FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement),new FrameworkPropertyMetadata(System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag)));

            // Resolver for .dll embedded in the executable
            var assemblies = new Dictionary<string, Assembly>();
            var current = Assembly.GetExecutingAssembly();
            // Only resources whose names end in ".dll" are loaded. The full resource name is the
            // dictionary key, so the resolver below finds an entry only when a resource is named
            // exactly "<assembly simple name>.dll".
            var names = current.GetManifestResourceNames().Where(n => n.EndsWith(".dll"));
            foreach (var name in names)
            {
                using (Stream stream = current.GetManifestResourceStream(name))
                {
                    if (stream == null)
                        continue;
                    // The whole resource is buffered so Assembly.Load can take it as a byte array.
                    byte[] data = new byte[stream.Length];
                    stream.Read(data, 0, data.Length);
                    try
                    {
                        // A resource that cannot be loaded as an assembly is skipped without any
                        // message.
                        assemblies.Add(name, Assembly.Load(data));
                    }
                    catch (System.Exception)
                    {
                    }
                }
            }
            AppDomain.CurrentDomain.AssemblyResolve += (ss, ee) =>
            {
                var name = new AssemblyName(ee.Name);
                var key = $"{name.Name}.dll";
                if (assemblies.ContainsKey(key))
                    return assemblies[key];
                return null;
            };

            try
            {
                // Opening the per-user configuration here makes a corrupt user.config throw
                // ConfigurationErrorsException at startup, where it can be handled.
                System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.PerUserRoamingAndLocal);
            }
            catch (System.Configuration.ConfigurationErrorsException e)
            {
                try
                {
                    // OK deletes the file named in the exception, confirms and exits. Cancel exits
                    // without deleting. Both paths end the process with code 0, so the user has to
                    // start the program again.
                    var resetSettings = MessageBox.Show(BeldeVia.Training.GUI.Properties.Resources.CorruptedSettings,
                        BeldeVia.Training.GUI.Properties.Resources.StartingRaltefenSuite, MessageBoxButton.OKCancel,
                        MessageBoxImage.Hand);
                    if (resetSettings == MessageBoxResult.OK)
                    {
                        File.Delete(e.Filename);
                        MessageBox.Show(BeldeVia.Training.GUI.Properties.Resources.RestoreSuccess,
                            BeldeVia.Training.GUI.Properties.Resources.StartingRaltefenSuite, MessageBoxButton.OK,
                            MessageBoxImage.Asterisk);
                    }
                    Environment.Exit(0);
                }
                catch (System.Exception)
                {
                    // Reached if the delete or a message box throws; the user sees the file path,
                    // and the process exits with -1.
                    MessageBox.Show(string.Format(BeldeVia.Training.GUI.Properties.Resources.RestoreFailure, e.Filename),
                        BeldeVia.Training.GUI.Properties.Resources.StartingRaltefenSuite, MessageBoxButton.OK,
                        MessageBoxImage.Hand);
                    Environment.Exit(-1);
                }
            }

            // DispatcherHelper captures the dispatcher of the calling thread, so this must run on
            // the UI thread. The registrations hand out this App instance for all three mode-state
            // interfaces.
            RalteFenSuiteServiceLocator.Initialize();
            DispatcherHelper.Initialize();
            ServiceLocator.Instance.Register<IExpertModeStateService>(() => this);
            ServiceLocator.Instance.Register<IDlagen1ModeStateService>(() => this);
            ServiceLocator.Instance.Register<IPreviewModeStateService>(() => this);
        }

        /// <summary>
        /// Startup handler. On a command-line parse error it returns before any window is created.
        /// </summary>
        private void ApplicationStartup(object sender, StartupEventArgs e)
        {

            // int.MaxValue milliseconds keeps tooltips open for as long as the pointer stays on
            // them.
            ToolTipService.ShowDurationProperty.OverrideMetadata(typeof(DependencyObject), new FrameworkPropertyMetadata(int.MaxValue));

            arguments = e.Args;
            try
            {
                CommandLineOptions = CommandLineParser.Parse<RalteFenGuiCommandLineOptions>(e.Args, CommandLineOptions, false);
            }
            catch (InvalidArgumentException)
            {
                return;
            }
            catch (BeldeVia.LogicException)
            {
                return;
            }

            // Overrides the system defined UI language if requested.
            if (!string.IsNullOrEmpty(CommandLineOptions.SetLocale.Value))
            {
                // Only "zh" selects Simplified Chinese. Any other non-empty value, for example
                // "de", selects en-US.
                if (CommandLineOptions.SetLocale.Value == "zh")
                {
                    System.Globalization.CultureInfo.CurrentUICulture = new System.Globalization.CultureInfo("ZH-HANS", false);
                    System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("ZH-HANS", false);
                }
                else
                {
                    System.Globalization.CultureInfo.CurrentUICulture = new System.Globalization.CultureInfo("EN-US", false);
                    System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("EN-US", false);
                }
            }
            else
            {
                // Otherwise the language chosen in the menu (SwitchLanguage) applies.
                System.Globalization.CultureInfo.CurrentUICulture = new System.Globalization.CultureInfo(BeldeVia.Training.GUI.Properties.Settings.Default.Culture, false);
                // With no --SetLocale value, the culture name stored in user settings is used for
                // both the UI and the formatting culture.
                System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo(BeldeVia.Training.GUI.Properties.Settings.Default.Culture, false);
            }

            startupDialog = new Startup();

            // The app exits when this dialog closes, which is why ShowMainWindow hides it and the
            // local close path closes it on purpose.
            startupDialog.Closed += (o, a) =>
            {
                Shutdown();
            };
            // Service mode needs a ProSuite or SDK code and local mode needs a FrameGrabber or SDK
            // code, so an SDK dongle enables both.
            startupDialog.ShowService = 
                Dongle.Instance.TestRalteFenProductCode(Dongle.ProductCode.ProSuite) ||
                Dongle.Instance.TestRalteFenProductCode(Dongle.ProductCode.RalteFenSdk);
            startupDialog.ShowLocal = 
                Dongle.Instance.TestRalteFenProductCode(Dongle.ProductCode.FrameGrabberLicense ) ||
                Dongle.Instance.TestRalteFenProductCode(Dongle.ProductCode.RalteFenSdk);

            // With neither license, a modal notice is shown and shutdown is requested.
            if (!startupDialog.ShowService && !startupDialog.ShowLocal)
            {
                var missingLicenseDialog = new MissingLicenseDialog();
                missingLicenseDialog.ShowDialog();
                Current.Shutdown();
            }

            // Nullable option: only when it is given on the command line does it overwrite the
            // stored EnablePreviewMode. IsPreviewMode is then set to the same value, which raises
            // its change notification and message.
            if (CommandLineOptions.EnablePreviewMode.Value.HasValue)
            {
                BeldeVia.Training.GUI.Properties.Settings.Default.EnablePreviewMode =
                    CommandLineOptions.EnablePreviewMode.Value.Value;
                IsPreviewMode = BeldeVia.Training.GUI.Properties.Settings.Default.EnablePreviewMode;
            }

            var args = e.Args.ToList();
            // True only if there is at least one argument and every argument has the exact
            // extension ".vwsa". For example, ["a.vwsa","b.vwsa"] gives true, ["a.vwsa","-x"]
            // gives false, and no arguments gives false.
            var vwsaFilesOpen = args.Count > 0;
            if (vwsaFilesOpen)
            {
                foreach (var arg in args)
                {
                    vwsaFilesOpen &= Path.GetExtension(arg) == ".vwsa";
                }
            }
            if (vwsaFilesOpen) // only check open
            {
                //check for opened raltefen
                var currentProcess = Process.GetCurrentProcess();
                // Other processes with the same name are treated as running instances that could
                // receive the files.
                var processes = Process.GetProcessesByName(currentProcess.ProcessName);


                foreach (var process in processes)
                {
                    if (currentProcess.Id != process.Id)
                    {

                        //Try to send cmd line args over pipe
                        try
                        {
                            foreach (var arg in args)
                            {
                                // One connection per argument, to the pipe named "raltefen_" plus
                                // the target process id. Connect waits up to 2000 ms, and
                                // disposing the writer closes the pipe so the receiver sees the
                                // end of each path.
                                var pipeName = "raltefen_" + process.Id;
                                var pipeClient = new NamedPipeClientStream(".", pipeName, PipeDirection.Out);
                                pipeClient.Connect(2000);
                                using (StreamWriter sw = new StreamWriter(pipeClient))
                                {
                                    sw.Write(arg);
                                    sw.Flush();
                                }
                            }
                            
                            // Exits as soon as one instance has received every argument. If
                            // connecting or writing fails, the error goes to the console and the
                            // next process is tried. If none works, startup continues here.
                            Environment.Exit(0);
                        }
                        catch (System.Exception ex)
                        {
                            Console.WriteLine(ex.Message);
                        }
                    }
                }
            }

            

            // With a debugger attached, exceptions stay unhandled. TimeoutException is left
            // unhandled here. Any other exception opens the error report the first time, then
            // disposes the control and shuts down; later ones are only marked handled.
            Current.DispatcherUnhandledException += (o, a) =>
            {
                if (Debugger.IsAttached)
                    a.Handled = false;
                else
                {
                    if (!(a.Exception is System.TimeoutException))
                    {
                        if (errorReport == null)
                        {
                            errorReport = new ErrorReport();
                            errorReport.DataContext = a.Exception;
                            WindowService.SetOwnerToApplication(errorReport);
                            errorReport.ShowDialog();
                            if (control != null)
                            {
                                control.Dispose();
                                control = null;
                            }
                            Current.Shutdown();
                        }

                        a.Handled = true;
                    }
                }
            };

            // Copies the debug-logging flag from the options into the dialog before it is shown.
            PopulateStartupDialog();
            startupDialog.Show();

            startupDialog.ContinueButton.Click += (o, a) =>
            {
                // Continue runs on the thread pool to keep the dialog responsive, so any window
                // work inside it has to go through Dispatcher.Invoke.
                Task.Run(() =>
                {
                    Continue();
                });
            };
        }

        private void PopulateStartupDialog()
        {
            startupDialog.LogDebug = CommandLineOptions.DebugLogging.Value;
        }
        #endregion

        #region Connect to service and load workspaces
        /// <summary>
        /// Called when the connection monitor reports a timeout. It waits out any close in
        /// progress, sets the creating flag, and starts an STA thread that builds the error window
        /// and runs its own dispatcher loop. That thread can only take the monitor after this lock
        /// is released. The window's action disposes the control and exits the process.
        /// </summary>
        private void Timeout()
        {
            lock (connectionErrorMut)
            {
                while (connectionErrorClosingWindows)
                {
                    Monitor.Wait(connectionErrorMut);
                }
                connectionErrorCreatingWindows = true;
                timeoutConnectionThread = new Thread(() =>
                {
                    try
                    {
                        Monitor.Enter(connectionErrorMut);
                        connectionErrorWindow = new ConnectionErrorDialog("", () =>
                        {
                            if (control != null)
                            {
                                control.Dispose();
                                control = null;
                            }
                            Environment.Exit(0);
                        });
                        connectionErrorWindow.Show();
                        connectionErrorWindow.Topmost = true;
                        // Closing the window shuts down its dispatcher, which lets Dispatcher.Run
                        // return and the thread end.
                        connectionErrorWindow.Closed += (sender2, e2) => { connectionErrorWindow.Dispatcher.InvokeShutdown(); };
                    }
                    finally
                    {
                        try
                        {
                            // Clears the creating flag and wakes waiters before releasing the
                            // monitor. Dispatcher.Run then blocks until shutdown, or until Recover
                            // interrupts the thread, and that interrupt is swallowed.
                            Monitor.PulseAll(connectionErrorMut);
                            connectionErrorCreatingWindows = false;
                            Monitor.Exit(connectionErrorMut);
                            Dispatcher.Run();
                        }
                        catch (ThreadInterruptedException) { }
                    }

                });
                // WPF windows need a single-threaded apartment.
                timeoutConnectionThread.SetApartmentState(ApartmentState.STA);
                timeoutConnectionThread.Start();
            }
        }

        /// <summary>
        /// Called when the connection comes back. It waits until the window has been built, sets
        /// the closing flag, and then closes the window on the window's own thread. There it
        /// interrupts the dispatcher thread, clears the flag and wakes waiters.
        /// </summary>
        private void Recover()
        {
            lock (connectionErrorMut)
            {
                while (connectionErrorCreatingWindows)
                {
                    Monitor.Wait(connectionErrorMut);
                }
                connectionErrorClosingWindows = true;
            }
            if (connectionErrorWindow != null)
            {
                connectionErrorWindow.Dispatcher.Invoke(new Action(() =>
                {
                    lock (connectionErrorMut)
                    {
                        connectionErrorWindow.Close();
                        connectionErrorWindow = null;
                        timeoutConnectionThread.Interrupt();
                        timeoutConnectionThread = null;
                        connectionErrorClosingWindows = false;
                        Monitor.PulseAll(connectionErrorMut);
                    }
                }));
            }
        }

        /// <summary>
        /// Called when the first Connect times out. It waits until no window is being created or
        /// closed, and if an error window exists, it sets IsTimeout on that window's own dispatcher
        /// thread.
        /// </summary>
        private void TimeoutHandler()
        {
            lock (connectionErrorMut)
            {
                while (connectionErrorCreatingWindows || connectionErrorClosingWindows)
                {
                    Monitor.Wait(connectionErrorMut);
                }
                if (connectionErrorWindow != null) // when service is actually shutting down a timeout exception might arrive before connectionerrorwindow is instanciated
                {
                    connectionErrorWindow.Dispatcher.Invoke(new Action(() =>
                    {
                        while (connectionErrorCreatingWindows)
                        {
                            Monitor.Wait(connectionErrorMut);
                        }
                        if (connectionErrorWindow != null)
                            connectionErrorWindow.IsTimeout = true;
                    }));
                    Thread.Sleep(new TimeSpan(100, 0, 0));
                }
            }
        }

        /// <summary>
        /// Tears down the session when the service reports a different server, then returns the
        /// user to the startup dialog on the UI thread.
        /// </summary>
        private void ServerChanged()
        {
            //When the ServerHasChanged event is fired the plugins might interact with the remote server which is already in wrong state
            Dispatcher.Invoke(new Action(() =>
            {
                if (mainWindow != null)
                {
                    mainWindow.PluginManager.DeInitializePlugins();
                    mainWindow.PipeServer.ClosePipe();
                }

                // The control is disposed only after plugins and the pipe are shut down, so
                // neither can still be using it.
                if (control != null)
                {
                    control.Dispose();
                    control = null;
                }
                startupDialog.Show();
            }));
        }

        private void ConnectToService()
        {
            startupDialog.InitializingMessage = BeldeVia.Training.GUI.Properties.Resources.Startup_InitializingRemoteMessage;

            EventHandler timeoutHandler = (o, e) =>
            {
                Timeout();
            };

            EventHandler recoverHandler = (o, e) =>
            {
                Recover();
            };

            EventHandler serverHandler = (o, e) =>
            {
                ServerChanged();
            };

            string Uri = startupDialog.ConnectUriBuilder.Uri.ToString();
            if (Uri.LastOrDefault() == '/')
                Uri = Uri.Substring(0, Uri.Length - 1);

            if (Uri.ToLower().StartsWith("http"))
            {
                control = new HttpControl(BeldeVia.UI.WpfImage.Factory);
                UI.ControlProtocolType.Initialize(ControlProtocol.Http);
            }
            else
            {
                throw new InvalidArgumentException(BeldeVia.Training.GUI.Properties.Resources.OnlyHttpIsSupported);
            }

            // attach eventhandlers that are invoked when connection problems/succesful data requests occur
            #region attach connectionmonitoring
            try
            {
                SynchronizationContext context = null;
                // Connect runs on the worker thread, so the UI thread's SynchronizationContext is
                // fetched through the dispatcher and passed along.
                this.Dispatcher.Invoke(() => context = SynchronizationContext.Current);
                (control as IRemoteControl).Connect(Uri, context);
                // Records from the service's info whether it runs in the cloud; exposed as
                // IsCloudMode.
                IsCloudMode = (control as IRemoteControl).ServiceInfos.ServiceRunsInTheCloud;
            }
            catch (System.TimeoutException)
            {
                // On a connect timeout the error window is updated, the half-built control is
                // discarded, and the exception goes on to Continue.
                TimeoutHandler();
                control.Dispose();
                control = null;
                throw;
            }

            var rc = control as IRemoteControl;
            //only set Eventhandler, after connection as it could otherwise spawn a non-sta thread that stole the handler
            rc.ConnectionMonitor.ServerConnectionRecovered += recoverHandler;
            rc.ConnectionMonitor.ServerHasChanged += serverHandler;
            rc.ConnectionMonitor.ServerTimedOut += timeoutHandler;
            #endregion

            // Check GUI assemlby version and lib version of combined connection
            Assembly asm = Assembly.GetExecutingAssembly();
            FileVersionInfo guiVersion = FileVersionInfo.GetVersionInfo(asm.Location);
            string guiVersionString = guiVersion.FileVersion;
            IVersion wsVersion = control.CLibraryVersion;
                        
            if (guiVersionString != $"{wsVersion.Major}.{wsVersion.Minor}.{wsVersion.Revision}.{wsVersion.Build}")
            {
                MessageBoxResult result = MessageBox.Show($"{string.Format(BeldeVia.Training.GUI.Properties.Resources.Startup_VersionMismatchMessage, guiVersionString, wsVersion)}", BeldeVia.Training.GUI.Properties.Resources.VersionMismatch, MessageBoxButton.YesNo, MessageBoxImage.Warning);
                // No drops the connection and leaves control null, so Continue returns without a
                // main window. Yes keeps the mismatched connection.
                if (result == MessageBoxResult.No)
                {
                    startupDialog.InitializingMessage = BeldeVia.Training.GUI.Properties.Resources.Disconnecting;
                    if (control != null)
                    {
                        control.Dispose();
                        control = null;
                    }
                }
            }
        }
        #endregion

        #region Connect Local
        /// <summary>
        /// Maps full path to file version for every file with this name. It looks relative to the
        /// working directory first, then in each PATH entry. Paths already found are skipped, so an
        /// empty PATH entry that resolves to the working directory adds nothing new.
        /// </summary>
        public Dictionary<string, string> ListLibraries(string fileName)
        {
            var files = new Dictionary<string, string>();
            if (File.Exists(fileName))
            {
                files.Add(Path.GetFullPath(fileName), FileVersionInfo.GetVersionInfo(Path.GetFullPath(fileName)).FileVersion);
            }
            var path = Environment.GetEnvironmentVariable("PATH");
            foreach (var location in path.Split(';'))
            {
                var f = Path.GetFullPath(Path.Combine(location, fileName));
                if (File.Exists(f) && !files.ContainsKey(f))
                {
                    var version = FileVersionInfo.GetVersionInfo(f);
                    files.Add(f, version.FileVersion);
                }
            }
            return files;
        }

        /// <summary>
        /// Prepares local mode: picks the native library, creates Local.Control on the UI thread,
        /// applies the GPU and cache options, and starts autosave. If no library is found, it
        /// returns with control null.
        /// </summary>
        private void StartLocally()
        {
            startupDialog.InitializingMessage = BeldeVia.Training.GUI.Properties.Resources.Startup_InitializingLocalMessage;

            var workspaceManager = new WorkspaceDirectory()
            {
                Path = BeldeVia.Training.GUI.Properties.Settings.Default.WorkspacePath
            };

            IVersion version = new Version();
            // With Major 3 and Minor 1 this looks for "raltefen_31.dll".
            Dictionary<string, string> libs = ListLibraries($"raltefen_{version.Major}{version.Minor}.dll");

            // If a debugger is attached, try to find versions with semver equality == and if not found apply semver compatibility ^ by major and minor
            if (Debugger.IsAttached)
            {
                // Under a debugger, zero matches or more than one match open a picker, and the
                // chosen path becomes the library path. Without a debugger, zero matches show an
                // error and stop; several matches proceed without choosing a path here.
                if (libs.Count != 1)
                {
                    BeldeVia.Training.Local.LibraryAccess.LibraryPath = ShowLibraryDialog(libs);
                }
            }
            // When not running from a development environment, we only allow equality
            else
            {
                if (libs.Count == 0)
                {
                    MessageBox.Show(String.Format(BeldeVia.Training.GUI.Properties.Resources.Startup_DllNotFound, version.Major, version.Minor),
                        BeldeVia.Training.GUI.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
            }


            var libraryAccess = new BeldeVia.Training.Local.LibraryAccess(workspaceManager);
            // The control is created on the UI thread with the GPU mode, the GPU device list and
            // the dialog's debug-logging flag.
            this.Dispatcher.Invoke(() => control = new BeldeVia.Training.Local.Control(libraryAccess, CommandLineOptions.GpuMode.Value, CommandLineOptions.GpuDevices.Value.ToList(), startupDialog.LogDebug));

            // It's exceptional, but necessary to access INotifyPropertyChanged on workspaces.
            var changeList = control.Workspaces as INotifyCollectionChanged;
            changeList.CollectionChanged += Change_CollectionChanged;

            UI.ControlProtocolType.Initialize(ControlProtocol.Local);
            
            // Optional command-line overrides, applied only when given: the optimized GPU memory
            // size, its maximum bin size, and an image cache path passed as
            // "training_image_cache_path=<path>".
            if (CommandLineOptions.OptimizedGpuMemoryOverride.Value == OptimizedGpuMemoryOverride.Set)
            {
                (control as BeldeVia.Local.Control).OptimizedGPUMemory(CommandLineOptions.OptimizedGpuMemoryBytes);
            }

            if (CommandLineOptions.OptimizedGpuMemoryMaxBinSizeOverride)
            {
                (control as BeldeVia.Local.Control).OptimizedGPUMemoryMaxBinSize(CommandLineOptions.OptimizedGpuMemoryMaxBinSizeBytes.Value);
            }

            if (!String.IsNullOrEmpty(CommandLineOptions.TrainingImageCachePath.Value))
            {
                (control as BeldeVia.Local.Control).GlobalConfig($"training_image_cache_path={CommandLineOptions.TrainingImageCachePath.Value}");
            }

            // Autosave is only for local version of suite
            var timer = new System.Timers.Timer();
            // Autosave runs only for a positive interval; for example, 00:05:00 gives 300000 ms.
            // Elapsed fires on a pool thread and saves every workspace flagged
            // IsModifiedSinceAutoSave, passing true.
            if (BeldeVia.Training.GUI.Properties.Settings.Default.AutoSaveInterval > TimeSpan.Zero)
            {
                timer.Interval = BeldeVia.Training.GUI.Properties.Settings.Default.AutoSaveInterval.TotalMilliseconds;
                timer.Elapsed += (o, a) =>
                {
                    foreach (var workspace in control.Workspaces)
                    {
                        if (workspace.IsModifiedSinceAutoSave)
                        {
                            workspace.Save(true);
                        }
                    }
                };
                timer.Start();
            }
        }

        private void Change_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// All work runs on the UI thread. The startup dialog is hidden only after the main window
        /// has loaded and handled the arguments. The control is assigned before the pipe server
        /// listens and plugins start, so both see a live control.
        /// </summary>
        private void ShowMainWindow(bool local, string username)
        {
            this.Dispatcher.Invoke(() =>
            {
                mainWindow = new MainWindow();
                WindowService.SetOwnerToApplication(mainWindow);
                mainWindow.Loaded += (o, a) =>
                {
                    mainWindow.HandleArgs(arguments);
                    startupDialog.Hide();
                };

                mainWindow.workspaceBrowser.Control = control;
                mainWindow.PipeServer.Listen();
                mainWindow.PluginManager.InitializePlugins();
                mainWindow.Show();                
                mainWindow.PollLogs();
                Current.MainWindow = mainWindow;
                // For a service session, closing the window returns to the startup dialog instead
                // of exiting. Settings are saved and the session is torn down only if no other
                // handler cancelled the close.
                if (!local)
                {
                    mainWindow.Closing += (o1, a1) =>
                    {
                        mainWindow.StopPollingLogs();
                        if (!a1.Cancel) // only persist settings if the mainwindow didn't cancel closing
                        {
                            BeldeVia.Training.GUI.Properties.Settings.Default.Save();

                            mainWindow.PluginManager.DeInitializePlugins();

                            mainWindow.PipeServer.ClosePipe();

                            if (control != null)
                            {
                                control.Dispose();
                                control = null;
                            }
                            startupDialog.Show();
                            Current.MainWindow = startupDialog;
                        }
                    };
                }
            });
        }
        /// <summary>
        /// Called from the worker thread. It shows the picker modally through the dispatcher with
        /// the startup dialog hidden. SelectedPath is captured in Closed, before ShowDialog
        /// returns, and stays null if the picker sets nothing.
        /// </summary>
        private string ShowLibraryDialog(Dictionary<string, string> libs)
        {
            string SelectedPath = null;
            this.Dispatcher.Invoke(() =>
            {
                LibraryResolve libraryResolve = new LibraryResolve();
                WindowService.SetOwnerToApplication(libraryResolve);
                libraryResolve.Paths = libs;
                libraryResolve.Closed += (o, a) =>
                {
                    SelectedPath = libraryResolve.SelectedPath;
                };
                startupDialog.Hide();
                libraryResolve.ShowDialog();
            });
            return SelectedPath;
        }

        #endregion

        #region Continue
        /// <summary>
        /// Runs after Continue is clicked. It starts the chosen back end and opens the main window
        /// only when control is non-null. Errors are shown as messages and the control is disposed.
        /// The finally block clears the dialog's progress text.
        /// </summary>
        private void Continue()
        {
            try
            {
                if (startupDialog.ConnectToService)
                {
                    ConnectToService();
                    if (control == null)
                        return;
                    ShowMainWindow(false, "");
                }
                else
                {
                    StartLocally();
                    if (control == null)
                        return;
                    ShowMainWindow(true, "");
                    this.Dispatcher.Invoke(() =>
                    {
                        mainWindow.Closing += (o1, a1) =>
                        {
                            mainWindow.StopPollingLogs();
                            // Any busy workspace cancels the close. Otherwise, for each modified
                            // workspace, Yes saves and closes it, No closes it without saving, and
                            // Cancel stops at once; workspaces already handled stay saved or
                            // closed.
                            if (control.Workspaces.Any((w) => w.IsBusy))
                            {
                                Message.Show(BeldeVia.Training.GUI.Properties.Resources.ClosingWorkspaceBusy, BeldeVia.Training.GUI.Properties.Resources.ClosingRaltefenSuite, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                a1.Cancel = true;
                            }
                            else
                            {
                                foreach (var workspace in control.Workspaces)
                                {
                                    if (workspace.IsModified)
                                    {
                                        MessageBoxResult result = Message.Show(
                                            string.Format(BeldeVia.Training.GUI.Properties.Resources.ClosingWorkspaceSave, workspace.DisplayName),
                                            BeldeVia.Training.GUI.Properties.Resources.ClosingRaltefenSuite,
                                            MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                                        if (result == MessageBoxResult.Yes)
                                        {
                                            workspace.Save(false);
                                        }
                                        else if (result == MessageBoxResult.Cancel)
                                        {
                                            a1.Cancel = true;
                                            return;
                                        }
                                        workspace.Close(true, false);
                                    }
                                }

                                // app not already shutting down because cancel has been pressed by the user and the mainwindow was told to not close
                                BeldeVia.Training.GUI.Properties.Settings.Default.Save();
                                
                                mainWindow.PluginManager.DeInitializePlugins();
                                mainWindow.PipeServer.ClosePipe();


                                if (control != null)
                                {
                                    control.Dispose();
                                    control = null;
                                }
                                // Closing the startup dialog triggers its Closed handler, which
                                // shuts the application down.
                                startupDialog.Close();
                            }
                        };
                    });
                }
            }
            catch (EndpointNotFoundException endpointException)
            {
                // A missing endpoint is reported with the inner exception's message and the URI
                // that was tried.
                MessageBox.Show(String.Format(BeldeVia.Training.GUI.Properties.Resources._0At1,
                        endpointException.InnerException.Message, startupDialog.ConnectUriBuilder.Uri),
                    BeldeVia.Training.GUI.Properties.Resources.ConnectToService, MessageBoxButton.OK, MessageBoxImage.Hand);
                control?.Dispose();
            }
            catch (System.Net.Sockets.SocketException socketException)
            {
                MessageBox.Show(String.Format(BeldeVia.Training.GUI.Properties.Resources._0At1, socketException.Message, startupDialog.ConnectUriBuilder.Uri),
                    BeldeVia.Training.GUI.Properties.Resources.ConnectToService, MessageBoxButton.OK, MessageBoxImage.Hand);
                control?.Dispose();
            }
            catch (System.Exception e)
            {
                MessageBox.Show(e.Message, BeldeVia.Training.GUI.Properties.Resources.StartingRaltefenSuite, MessageBoxButton.OK, MessageBoxImage.Hand);
                control?.Dispose();
            }
            finally
            {
                startupDialog.InitializingMessage = null;
            }
        }
        #endregion

        #region Property Change

        /// <summary>
        /// Each mode setter writes to user settings, which are saved when the main window closes.
        /// It then raises PropertyChanged and broadcasts a message carrying the new value through
        /// the MVVM Light Messenger.
        /// </summary>
        public bool IsExpertMode
        {
            get { return BeldeVia.Training.GUI.Properties.Settings.Default.IsExpertMode; }
            set
            {
                BeldeVia.Training.GUI.Properties.Settings.Default.IsExpertMode = value;
                RaisePropertyChanged("IsExpertMode");
                Messenger.Default.Send(new IsExpertModeChangedMessage(BeldeVia.Training.GUI.Properties.Settings.Default.IsExpertMode));
            }
        }

        public bool IsDlagen1Mode
        {
            get { return BeldeVia.Training.GUI.Properties.Settings.Default.IsDlagen1Mode; }
            set
            {
                BeldeVia.Training.GUI.Properties.Settings.Default.IsDlagen1Mode = value;
                RaisePropertyChanged("IsDlagen1Mode");
                Messenger.Default.Send(new IsDlagen1ModeChangedMessage(BeldeVia.Training.GUI.Properties.Settings.Default.IsDlagen1Mode));
            }
        }

        /// <summary>
        /// Read-only here; only the command-line option in ApplicationStartup changes it.
        /// </summary>
        public bool EnablePreviewMode
        {
            get { return BeldeVia.Training.GUI.Properties.Settings.Default.EnablePreviewMode; }
        }

        public bool IsPreviewMode
        {
            get { return BeldeVia.Training.GUI.Properties.Settings.Default.IsPreviewMode; }
            set
            {
                BeldeVia.Training.GUI.Properties.Settings.Default.IsPreviewMode = value;
                RaisePropertyChanged("IsPreviewMode");
                Messenger.Default.Send(new IsPreviewModeChangedMessage(BeldeVia.Training.GUI.Properties.Settings.Default.IsPreviewMode));
            }

        }

        public bool IsCloudMode { get; private set; }


        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string prop)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
        }
        #endregion

        #region Close
        /// <summary>
        /// On exit, the service locator is disposed if it was initialized and implements
        /// IDisposable.
        /// </summary>
        private void App_OnExit(object sender, ExitEventArgs e)
        {
            if (ServiceLocator.IsInitialized)
            {
                (ServiceLocator.Instance as IDisposable)?.Dispose();
            }
        }
        #endregion
    }
}
