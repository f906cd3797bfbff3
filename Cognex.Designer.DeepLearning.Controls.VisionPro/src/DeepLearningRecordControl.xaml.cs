/*
 * Hosts a record display inside the control's WfHost and ties it to a record editor view model for
 * one deep learning sub task. InitializeRecordViewModel must run first: it captures the calling
 * thread's SynchronizationContext, creates the view model and subscribes to the sub task, the view
 * model and its record tree. When the sub task raises an OverallRecord change, the selectable
 * records are rebuilt on that captured context. A new SelectedRecord is pushed into the display
 * and the record tree, and the tree's ImageToDisplay changes update the shown image.
 * CleanUpAfterOldSubTask followed by SwitchToNewSubTask moves the OverallRecord subscription from
 * one sub task to the next.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;
using Cognex.Designer.DeepLearning.Controls.VisionPro.ViewModels;
using Cognex.Designer.DeepLearning.Controls.VisionPro.ViewModels.Records;
using Cognex.Designer.DeepLearning.VisionPro;
using Cognex.VisionPro;
using System.ComponentModel;
using System.Threading;

namespace Cognex.Designer.DeepLearning.Controls.VisionPro
{
    /// <summary>
    /// Record editor user control
    /// </summary>
    public partial class DeepLearningRecordControl
    {
        /// <summary>
        /// Stays null until InitializeRecordViewModel runs, and the null checks in SubTask,
        /// SwitchToNewSubTask and CleanUpAfterOldSubTask rely on that.
        /// </summary>
        private DeepLearningRecordEditorViewModel _viewModel;
        private readonly CogRecordDisplay _display = new CogRecordDisplay();
        /// <summary>
        /// Records and the tree are updated through Send on this context, so that work runs on the
        /// initializing thread even when OverallRecord changes are raised elsewhere; Send blocks
        /// the caller until the delegate finishes.
        /// </summary>
        private SynchronizationContext _uiContext;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeepLearningRecordControl"/> class.
        /// </summary>
        public DeepLearningRecordControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets the sub task.
        /// </summary>
        private DeepLearningVisionProSubTask SubTask
        {
            // Reads through the view model, so it follows SwitchToNewSubTask and is null before
            // initialization.
            get { return _viewModel?.SubTask; }
        }

        /// <summary>
        /// Initializes the record view model.
        /// </summary>
        /// <param name="subTask">The sub task.</param>
        /// <exception cref="System.InvalidOperationException">View model is already initialized.</exception>
        public void InitializeRecordViewModel(DeepLearningVisionProSubTask subTask)
        {
            // One-time setup: a second call throws, so the display, context and handlers are wired
            // only once.
            if (_viewModel != null)
            {
                throw new InvalidOperationException("View model is already initialized.");
            }

            this.WfHost.Child = _display;

            // Captured before any Send below; every later Send in this class uses this context.
            _uiContext = SynchronizationContext.Current;
            _viewModel = new DeepLearningRecordEditorViewModel(subTask);
            this.DataContext = _viewModel;
            // The view model already holds subTask, so the effect here is to subscribe
            // SubTaskRecordOnPropertyChanged.
            SwitchToNewSubTask(subTask);
            // Handlers are attached before the first UpdateRecords, so the SelectedRecord it sets
            // reaches the display.
            _viewModel.PropertyChanged += UpdateDisplayedRecord;
            _viewModel.RecordTree.PropertyChanged += UpdateDisplayedImage;
            _uiContext.Send(x => _viewModel.UpdateRecords(), null);

        }

        /// <summary>
        /// Cleans up after old sub task.
        /// </summary>
        /// <param name="newSubTask">The new sub task.</param>
        public void CleanUpAfterOldSubTask(DeepLearningSubTaskBase newSubTask)
        {
            // Detaches from the outgoing sub task; a null successor also removes all listeners in
            // the record tree.
            if (SubTask != null)
                SubTask.PropertyChanged -= SubTaskRecordOnPropertyChanged;
            if (newSubTask == null)
            {
                _viewModel?.RecordTree.CleanupAllListenersInTree();
            }
        }

        /// <summary>
        /// Switches to new sub task.
        /// </summary>
        /// <param name="newSubTask">The new sub task.</param>
        public void SwitchToNewSubTask(DeepLearningVisionProSubTask newSubTask)
        {
            // Before initialization nothing is assigned and no handler is attached.
            if(_viewModel!=null) _viewModel.SubTask = newSubTask;
            if (SubTask != null)
                SubTask.PropertyChanged += SubTaskRecordOnPropertyChanged;
        }

        /// <summary>
        /// Updates the displayed image.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="propertyChangedEventArgs">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void UpdateDisplayedImage(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Only ImageToDisplay changes reach the display; other tree changes are ignored here.
            if (propertyChangedEventArgs.PropertyName == nameof(DeepLearningRecordTreeViewModel.ImageToDisplay))
            {
                _display.Image = _viewModel.RecordTree.ImageToDisplay;
            }
        }

        /// <summary>
        /// Sub task property changed method
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="propertyChangedEventArgs">changed property event arguments</param>
        public void SubTaskRecordOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Only OverallRecord changes rebuild the list, and the rebuild selects OverallRecord
            // again when it is not null.
            if (propertyChangedEventArgs.PropertyName == nameof(DeepLearningVisionProSubTask.OverallRecord))
            {
                _uiContext.Send(x => _viewModel.UpdateRecords(), null);
            }
        }

        private void UpdateDisplayedRecord(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (propertyChangedEventArgs.PropertyName == nameof(DeepLearningRecordEditorViewModel.SelectedRecord))
            {
                // Listeners of the old tree are removed before the tree is rebuilt for the new
                // record.
                _viewModel?.RecordTree.CleanupAllListenersInTree();
                SetDisplayRecord();
            }
        }

        private void SetDisplayRecord()
        {
            ICogRecord toDisplay = _viewModel.SelectedRecord;
            // Creates the WinForms control's handle if the host has not done so yet, before a
            // record is assigned.
            if (!_display.Created)
            {
                _display.CreateControl();
            }

            _display.Record = toDisplay;
            _uiContext.Send(x => _viewModel.RecordTree.UpdateRootRecord(toDisplay), null);

            // The whole record is fitted first; for any record other than the overall record, that
            // fit is replaced by the view's stored pan and zoom.
            _display.Fit(true);
            if (toDisplay != null && toDisplay != _viewModel.SubTask.OverallRecord)
            {
                ZoomToSpecificView();
            }
        }

        private void ZoomToSpecificView()
        {
            _display.PanX = _viewModel.SelectedPanX;
            _display.PanY = _viewModel.SelectedPanY;
            double zoom;
            // Fits the view's longer side to the matching display side: a 800x600 display with a
            // 400x100 view gives 800/400 = 2; a 100x300 view gives 600/300 = 2.
            if (_viewModel.SelectedWidth >= _viewModel.SelectedHeight)
            {
                zoom = _display.Width / _viewModel.SelectedWidth;
            }
            else
            {
                zoom = _display.Height / _viewModel.SelectedHeight;
            }

            _display.Zoom = zoom;
        }
    }
}
