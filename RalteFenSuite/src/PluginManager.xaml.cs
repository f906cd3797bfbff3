/*
 * Plug-in paths live only in Settings.Default.Plugins, and the list box shows that same
 * collection. InitializePlugins and AddClick turn a path into live plug-ins through Load, which
 * fills the loaded list. DeInitializePlugins undoes them and empties the list. A path is stored
 * only after its assembly loaded, and removing a path leaves its running plug-ins alone.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using BeldeVia.Training.GUI.Properties;
using Microsoft.Win32;
using RalteFen.NET.UI.Interfaces;

namespace BeldeVia.Training.GUI
{
    /// <summary>
    /// The plug-ins of the GUI: the assemblies named in the Plugins setting, each holding IPlugin
    /// types. InitializePlugins makes and initializes each one with the main window; one that
    /// cannot be loaded is reported and the others still load. Closing the window hides it.
    /// </summary>
    public partial class PluginManager
    {
        private readonly IMainWindow mainWindow;
        /// <summary>
        /// Plug-ins made by Load, in load order; Load checks it to refuse an assembly whose plug-in
        /// type is already running.
        /// </summary>
        private readonly List<IPlugin> loaded = new List<IPlugin>();

        public PluginManager(IMainWindow mainWindow)
        {
            this.mainWindow = mainWindow;
            InitializeComponent();
            // A missing setting is replaced so the binding, Cast and Add below always have a
            // collection to work on.
            if (Settings.Default.Plugins == null)
            {
                Settings.Default.Plugins = new System.Collections.Specialized.StringCollection();
            }
            // A StringCollection sends no change notices, so AddClick and RemoveClick call
            // Items.Refresh after changing it.
            plugins.ItemsSource = Settings.Default.Plugins;
        }

        public void InitializePlugins()
        {
            // A path that fails is reported but stays in the setting, so it is reported again on
            // each call.
            foreach (var path in Settings.Default.Plugins.Cast<string>().ToList())
            {
                Load(path);
            }
        }

        public void DeInitializePlugins()
        {
            foreach (var plugin in loaded)
            {
                plugin.DeInitialize();
            }
            // Emptying the list lets a later InitializePlugins make the same types again without
            // the already-loaded error.
            loaded.Clear();
        }

        /// <summary>
        /// Makes and initializes the plug-ins of an assembly; false (and reported) when none could be.
        /// </summary>
        private bool Load(string path)
        {
            string error;
            try
            {
                // Interfaces count as abstract, so only concrete IPlugin types remain; any other
                // failure from GetTypes falls to the general catch below.
                var types = Assembly.LoadFrom(path).GetTypes().Where(t => typeof(IPlugin).IsAssignableFrom(t) && !t.IsAbstract).ToList();
                if (types.Count == 0)
                {
                    error = string.Format(Properties.Resources.Error_PluginNotFoundInAssembly, path);
                }
                else if (types.Any(t => loaded.Any(p => p.GetType() == t)))
                {
                    error = string.Format(Properties.Resources.Error_PluginAlreadyLoaded, path);
                }
                else
                {
                    // If Initialize throws partway, the plug-ins made before it stay in loaded
                    // while the method reports and returns false.
                    foreach (var type in types)
                    {
                        var plugin = (IPlugin)Activator.CreateInstance(type);
                        plugin.Initialize(mainWindow);
                        loaded.Add(plugin);
                    }
                    return true;
                }
            }
            catch (System.Exception ex) when (ex is BadImageFormatException || ex is FileNotFoundException || ex is FileLoadException)
            {
                error = string.Format(Properties.Resources.Error_PluginNotNetAssembly, path);
            }
            catch (System.Exception ex)
            {
                error = string.Format(Properties.Resources.Error_PluginInitalizing, path, ex.Message);
            }
            MessageBox.Show(error, Properties.Resources.PluginManager, MessageBoxButton.OK, MessageBoxImage.Error);
            return false;
        }

        private void AddClick(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog { Filter = Properties.Resources.RalteFenPlugindllAllFiles };
            // The path is stored and saved only after Load returned true.
            if (dialog.ShowDialog(this) == true && Load(dialog.FileName))
            {
                Settings.Default.Plugins.Add(dialog.FileName);
                Settings.Default.Save();
                plugins.Items.Refresh();
            }
        }

        private void RemoveClick(object sender, RoutedEventArgs e)
        {
            if (plugins.SelectedItem is string path &&
                MessageBox.Show(this, Properties.Resources.PluginManager_RemovePluginConfirm, Properties.Resources.Warning_RemovePlugin, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                // Only the stored path goes; plug-ins already made from it keep running until
                // DeInitializePlugins.
                Settings.Default.Plugins.Remove(path);
                Settings.Default.Save();
                plugins.Items.Refresh();
            }
        }

        private void CloseClick(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Cancelling keeps this window alive, so the same instance can be shown again.
            e.Cancel = true;
            Hide();
        }
    }
}
