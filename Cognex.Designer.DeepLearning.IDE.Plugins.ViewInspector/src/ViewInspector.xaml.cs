/*
 * Shows, in a dockable tool window, the database and selected view of whichever deep learning
 * block editor is the current document. Visibility drives the wiring. While the window is shown,
 * it listens for current-document changes and binds to the current editor. When it is hidden, it
 * stops listening and unbinds. BindToEditor is the one place that moves the ViewSelected
 * subscription from the old editor to the new one and hands the new editor's database to
 * viewInspectorControl. Each view key then selected in the bound editor is passed on to that same
 * control.
 */
using Cognex.Designer.DeepLearning.IDE.Internal.Document;
using Cognex.Designer.Editor.Modes;
using Cognex.Designer.IDE.Documents;
using Cognex.Designer.IDE.ToolWindows.Internal;
using Cognex.ServiceLocator;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using BeldeVia.Training;
using BeldeVia.Training.UI;

namespace Cognex.Designer.DeepLearning.IDE.Plugins
{
    [ExportToolWindow(ToolWindowName = ToolName)]
    /// <summary>
    /// Interaction logic for ViewInspector.xaml
    /// </summary>
    public partial class ViewInspector : ToolViewModelBase, INotifyPropertyChanged
    {
        public const string ToolName = "ViewInspector";
        internal List<IDeepLearningBlockEditor> editors = new List<IDeepLearningBlockEditor>();
        private IDeepLearningBlockEditor blockEditor;
        public IDeepLearningBlockEditor BlockEditor
        {
            get
            {
                return blockEditor;
            }
            private set
            {
                blockEditor = value;
            }
        }

        [ImportingConstructor]
        public ViewInspector(IDevEnvModeProvider mode)
            : base(mode)
        {
            InitializeComponent();
            // Bindings in the XAML resolve against this object.
            DataContext = this;
            // Captured by the visibility handler, so the same manager instance is used to
            // subscribe and to unsubscribe.
            var documentManager = Locator.Current.GetInstance<IDocumentManager>();

            this.Title = ToolName;
            this.Name = ToolName;
            this.ToolTip = ToolName;
            this.ContentId = "viewInspector";

            this.CanHide = true;
            IsVisibleChanged += (o, a) =>
            {
                if (IsVisible)
                {
                    documentManager.CurrentDocumentChanged += currentDocumentChanged;
                    // A current document that is not a block editor leaves the window unbound
                    // until one becomes current.
                    if (documentManager.CurrentDocument is IDeepLearningBlockEditor)
                        BindToEditor(documentManager.CurrentDocument as IDeepLearningBlockEditor);

                }
                else
                {
                    documentManager.CurrentDocumentChanged -= currentDocumentChanged;
                    // Besides clearing the control's database, unbinding detaches ViewSelected, so
                    // a hidden window no longer receives selections.
                    BindToEditor(null);
                }


            };

            this.Loaded += ViewInspectorLoaded;
        }

        private void ViewInspectorLoaded(object sender, RoutedEventArgs e)
        {
            // Runs the mode-change handling once at load time with the provider's current mode, so
            // the window starts in step with the mode without waiting for a change.
            OnDevEnvModeChanged(this, new DevEnvModeChangedEventArgs(DevEnvModeProvider.Mode, DevEnvMode.Unknown));
        }

        private void HandleViewChanged(ViewKey viewKey)
        {
            viewInspectorControl.ViewKey = viewKey;
        }

        private void BindToEditor(IDeepLearningBlockEditor editor)
        {
            // Rebinding the same editor returns early. Without this, the detach and attach below
            // would run again for an editor that is already bound.
            if (BlockEditor == editor)
                return;

            // The view selected in the bound editor reaches the inspector; an unbound one no longer does.
            if (BlockEditor != null)
                BlockEditor.DatabaseExplorer.ViewSelected -= HandleViewChanged;
            BlockEditor = editor;
            // A null editor sets Database to null, which clears the inspector.
            viewInspectorControl.Database = editor?.DatabaseExplorer.Database;
            if (editor != null)
                editor.DatabaseExplorer.ViewSelected += HandleViewChanged;
        }

        private void currentDocumentChanged(object sender, EventArgs e)
        {
            // Documents of other kinds are ignored rather than unbinding. For example, switching
            // to a document that is not a block editor keeps the last editor's database shown.
            if (!((sender as IDocumentManager).CurrentDocument is IDeepLearningBlockEditor editor))
            {
                return;
            }
            BindToEditor(editor);
        }

        private void DeInitialize()
        {

        }
    }
}
