/*
 * Lists the workspaces of Control and lets the user open, import, save, close and export them
 * through routed commands. Each command binding pairs an action with a CanExecute test on the
 * selected item, so the commands follow its state. Every change to the list goes through Refresh,
 * whether it comes from the control's collection or from an action here. Refresh rebuilds the
 * items and restores the selection by display name. Opening reports the workspace to
 * WorkspaceSelected listeners, and closing reports null.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using RalteFen.NET.UI.Interfaces;

namespace BeldeVia.Training.UI
{
    /// <summary>
    /// Lists the control's workspaces: opens one (WorkspaceSelected), imports, saves, closes and
    /// exports them, and exports one to a runtime service through ExportToService.
    /// </summary>
    public partial class WorkspaceBrowser : IWorkspaceBrowser
    {
        public static readonly RoutedUICommand OpenWorkspace = new RoutedUICommand("Open", nameof(OpenWorkspace), typeof(WorkspaceBrowser));
        public static readonly RoutedUICommand ImportWorkspaceCommand = new RoutedUICommand("Import", nameof(ImportWorkspaceCommand), typeof(WorkspaceBrowser), new InputGestureCollection { new KeyGesture(Key.I, ModifierKeys.Control) });
        public static readonly RoutedUICommand SaveWorkspace = new RoutedUICommand("Save", nameof(SaveWorkspace), typeof(WorkspaceBrowser), new InputGestureCollection { new KeyGesture(Key.S, ModifierKeys.Control) });
        public static readonly RoutedUICommand CloseWorkspace = new RoutedUICommand("Close", nameof(CloseWorkspace), typeof(WorkspaceBrowser));
        public static readonly RoutedUICommand ExportWorkspace = new RoutedUICommand("Export", nameof(ExportWorkspace), typeof(WorkspaceBrowser));
        public static readonly RoutedUICommand ExportWorkspaceToService = new RoutedUICommand("Export to service", nameof(ExportWorkspaceToService), typeof(WorkspaceBrowser));

        /// <summary>
        /// Backing field for Control; its setter keeps the collection-change subscription tied to
        /// whichever control is current.
        /// </summary>
        private IControl control;

        public WorkspaceBrowser()
        {
            InitializeComponent();
            // Open needs a selection, save needs a modified one, and close and both exports need
            // an open one. File export also needs the local protocol, and service export needs a
            // remote licence and an ExportToService handler.
            CommandBindings.Add(new SaveCommandBinding(OpenWorkspace, (o, e) => Select(Selected, true), (o, e) => e.CanExecute = Selected != null));
            CommandBindings.Add(new SaveCommandBinding(ImportWorkspaceCommand, (o, e) => Import(), (o, e) => e.CanExecute = Control != null));
            // Refresh after saving so the list shows the saved state.
            CommandBindings.Add(new SaveCommandBinding(SaveWorkspace, (o, e) => { Selected.Save(false); Refresh(); }, (o, e) => e.CanExecute = Selected?.IsModified == true));
            CommandBindings.Add(new SaveCommandBinding(CloseWorkspace, (o, e) => Close(Selected), (o, e) => e.CanExecute = Selected?.IsOpen == true));
            CommandBindings.Add(new SaveCommandBinding(ExportWorkspace, (o, e) => Export(Selected), (o, e) => e.CanExecute = Selected?.IsOpen == true && ControlProtocolType.Current == ControlProtocol.Local));
            CommandBindings.Add(new SaveCommandBinding(ExportWorkspaceToService, (o, e) => AskExportToService(Selected), (o, e) => e.CanExecute = Selected?.IsOpen == true && IsRemoteLicensed && ExportToService != null));
        }

        public event WorkspaceSelectedHandler WorkspaceSelected;

        /// <summary>
        /// The control whose workspaces are listed.
        /// </summary>
        public IControl Control
        {
            get { return control; }
            set
            {
                // The old collection is unhooked before the control is replaced, so a previous
                // control's changes no longer refresh this list.
                if (control?.Workspaces is INotifyCollectionChanged old)
                {
                    old.CollectionChanged -= WorkspacesChanged;
                }
                control = value;
                if (control?.Workspaces is INotifyCollectionChanged workspaces)
                {
                    workspaces.CollectionChanged += WorkspacesChanged;
                }
                // With a null Control, Refresh sets the list's source to null and nothing is
                // selected.
                Refresh();
            }
        }

        /// <summary>
        /// Where the progress of exports is shown (the main window's status bar).
        /// </summary>
        public ItemCollection StatusItemContainer { get; set; }

        /// <summary>
        /// The runtime service an export goes to unless the user names another.
        /// </summary>
        public string DefaultServerAddress { get; set; }

        /// <summary>
        /// Exports a workspace's runtime archive to the service at an address under a name.
        /// </summary>
        public Action<IWorkspace, string, string> ExportToService { get; set; }

        /// <summary>
        /// True when the licence allows exports to a runtime service.
        /// </summary>
        public bool IsRemoteLicensed { get; set; }

        /// <summary>
        /// Null when nothing is selected or the item is not an IWorkspace, which is what the
        /// CanExecute tests check.
        /// </summary>
        private IWorkspace Selected => list.SelectedItem as IWorkspace;

        /// <summary>
        /// Adds the workspace of a ".vwsa" archive, named after the file, and opens it.
        /// </summary>
        public void ImportWorkspace(string path)
        {
            IWorkspace workspace;
            // The stream is disposed once Add has read it. The workspace takes the file name
            // without its extension, so "cells.vwsa" gives "cells". A failing read throws before
            // Refresh.
            using (var archive = File.OpenRead(path))
            {
                workspace = Control.Workspaces.Add(Path.GetFileNameWithoutExtension(path), archive);
            }
            // Refresh first, so the new workspace is in the list before Select opens and reports
            // it.
            Refresh();
            Select(workspace, true);
        }

        /// <summary>
        /// Fits the list's columns to their content.
        /// </summary>
        public void AutoSizeColumns()
        {
            // Width 0 followed by NaN forces each column to measure its content again; assigning
            // NaN to a column that is already NaN would change nothing.
            foreach (var column in columns.Columns)
            {
                column.Width = 0;
                column.Width = double.NaN;
            }
        }

        private void Refresh()
        {
            // Dispatcher.Invoke lets Refresh be called from a collection-change handler on any
            // thread.
            Dispatcher.Invoke(() =>
            {
                // The selected name is captured before ItemsSource is replaced, then looked up
                // again. If nothing was selected, or no workspace still has that name,
                // FirstOrDefault gives null and the selection clears. ToList gives the list a
                // snapshot.
                var selected = Selected?.DisplayName;
                list.ItemsSource = Control?.Workspaces.ToList();
                list.SelectedItem = Control?.Workspaces.FirstOrDefault(w => w.DisplayName == selected);
            });
        }

        private void WorkspacesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Refresh();
        }

        private void Select(IWorkspace workspace, bool open)
        {
            // Only a closed workspace is opened; an open one is just refreshed and reported again.
            if (open && !workspace.IsOpen)
            {
                workspace.Open(false);
            }
            Refresh();
            WorkspaceSelected?.Invoke(workspace);
        }

        private void ListMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (Selected != null)
            {
                Select(Selected, true);
            }
        }

        private void Import()
        {
            var dialog = new OpenFileDialog { Filter = "Workspace archive|*.vwsa" };
            if (dialog.ShowDialog() == true)
            {
                ImportWorkspace(dialog.FileName);
            }
        }

        private void Close(IWorkspace workspace)
        {
            var save = false;
            // Only a modified workspace asks first: Cancel leaves it open and changes nothing, Yes
            // saves on close, and No discards. An unmodified workspace closes without saving.
            if (workspace.IsModified)
            {
                var answer = MessageBox.Show($"Save the changes to '{workspace.DisplayName}'?", "Close", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                if (answer == MessageBoxResult.Cancel)
                {
                    return;
                }
                save = answer == MessageBoxResult.Yes;
            }
            workspace.Close(true, save);
            Refresh();
            // Null tells WorkspaceSelected listeners that no workspace is current any more.
            WorkspaceSelected?.Invoke(null);
        }

        private void Export(IWorkspace workspace)
        {
            // The dialog proposes the display name plus ".vwsa", e.g. "cells.vwsa".
            var dialog = new SaveFileDialog { Filter = "Workspace archive|*.vwsa", FileName = workspace.DisplayName + ".vwsa" };
            if (dialog.ShowDialog() == true)
            {
                // File.Create overwrites an existing file; the using closes it after the export
                // stream has been copied in.
                using (var file = File.Create(dialog.FileName))
                {
                    workspace.Export(true).CopyTo(file);
                }
            }
        }

        private void AskExportToService(IWorkspace workspace)
        {
            // The dialog is built in code: two text boxes prefilled with DefaultServerAddress and
            // the workspace name, and a default button so Enter confirms.
            var address = new TextBox { Text = DefaultServerAddress, MinWidth = 300, Margin = new Thickness(4) };
            var name = new TextBox { Text = workspace.DisplayName, Margin = new Thickness(4) };
            var ok = new Button { Content = "Export", IsDefault = true, Margin = new Thickness(4), Padding = new Thickness(8, 2, 8, 2), HorizontalAlignment = HorizontalAlignment.Right };
            var panel = new StackPanel { Margin = new Thickness(8) };
            panel.Children.Add(new TextBlock { Text = "Runtime service address" });
            panel.Children.Add(address);
            panel.Children.Add(new TextBlock { Text = "Runtime workspace name" });
            panel.Children.Add(name);
            panel.Children.Add(ok);
            // Owning the dialog by this browser's window keeps it in front of that window.
            var window = new Window { Title = "Export to service", Content = panel, SizeToContent = SizeToContent.WidthAndHeight, Owner = Window.GetWindow(this) };
            // Setting DialogResult closes the modal window and makes ShowDialog return true;
            // closing it any other way exports nothing.
            ok.Click += (o, a) => window.DialogResult = true;
            if (window.ShowDialog() == true)
            {
                // The edited texts go to ExportToService as typed; CanExecute has already required
                // it to be non-null.
                ExportToService(workspace, address.Text, name.Text);
            }
        }
    }
}
