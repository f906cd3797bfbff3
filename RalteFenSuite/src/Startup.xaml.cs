using System;
using System.Windows;
using BeldeVia.Training.GUI.Properties;

namespace BeldeVia.Training.GUI
{
    /// <summary>
    /// The first window: connect to a service or run locally (with the workspace directory), and
    /// debug logging. The choices are kept in the settings when the user continues. Continue runs
    /// on a worker thread, so the choices are plain values it may read from there.
    /// </summary>
    public partial class Startup
    {
        private bool logDebugValue;

        public Startup()
        {
            InitializeComponent();
            if (string.IsNullOrEmpty(Settings.Default.WorkspacePath))
            {
                Settings.Default.WorkspacePath = new BeldeVia.Training.Local.WorkspaceDirectory().Path;
            }
            uri.Text = Settings.Default.ConnectUri.ToString();
            workspacePath.Text = Settings.Default.WorkspacePath;
            LogDebug = Settings.Default.LogDebug;
            serviceChoice.IsChecked = Settings.Default.ConnectToService;
            localChoice.IsChecked = !Settings.Default.ConnectToService;
            ContinueButton.Click += (o, a) =>
            {
                Settings.Default.ConnectToService = ConnectToService;
                Settings.Default.ConnectUri = ConnectUriBuilder.Uri;
                Settings.Default.WorkspacePath = workspacePath.Text;
                Settings.Default.LogDebug = LogDebug;
                Settings.Default.Save();
            };
        }

        /// <summary>
        /// Offers the connection to a service (the licence allows it).
        /// </summary>
        public bool ShowService
        {
            get { return serviceChoice.IsEnabled; }
            set { Offer(serviceChoice, localChoice, value); }
        }

        /// <summary>
        /// Offers to run locally (the licence allows it).
        /// </summary>
        public bool ShowLocal
        {
            get { return localChoice.IsEnabled; }
            set { Offer(localChoice, serviceChoice, value); }
        }

        public bool ConnectToService { get; private set; }

        public UriBuilder ConnectUriBuilder { get; private set; } = new UriBuilder(Settings.Default.ConnectUri);

        public bool LogDebug
        {
            get { return logDebugValue; }
            set
            {
                logDebugValue = value;
                Dispatcher.Invoke(() => logDebug.IsChecked = value);
            }
        }

        /// <summary>
        /// What is being done after Continue; while it is set, Continue is disabled.
        /// </summary>
        public string InitializingMessage
        {
            set
            {
                Dispatcher.Invoke(() =>
                {
                    message.Text = value ?? "";
                    ContinueButton.IsEnabled = value == null;
                });
            }
        }

        private static void Offer(FrameworkElement choice, System.Windows.Controls.RadioButton other, bool offered)
        {
            choice.IsEnabled = offered;
            if (!offered && ((System.Windows.Controls.RadioButton)choice).IsChecked == true)
            {
                other.IsChecked = true;
            }
        }

        private void ChoiceChanged(object sender, RoutedEventArgs e)
        {
            ConnectToService = serviceChoice.IsChecked == true;
        }

        private void UriChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                ConnectUriBuilder = new UriBuilder(uri.Text);
            }
            catch (UriFormatException)
            {
                // Kept as it was until the text is an address again.
            }
        }

        private void LogDebugChanged(object sender, RoutedEventArgs e)
        {
            logDebugValue = logDebug.IsChecked == true;
        }

        private void BrowseClick(object sender, RoutedEventArgs e)
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog { Description = Properties.Resources.PleaseSelectALocationWhichContainsTheWorkspaces, SelectedPath = workspacePath.Text })
            {
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    workspacePath.Text = dialog.SelectedPath;
                }
            }
        }
    }
}
