/*
 * Backs the record editor: it holds the sub task, a record tree and the list of selectable
 * records, which is the overall record followed by each non-cleared view record of the child
 * blocks. Selecting a record parses its annotation as "tool - ViewN" to load that view's stored
 * pan and size, then notifies listeners. Any record tree property change stores the selected
 * record as the sub task's record configuration.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Cognex.Designer.DeepLearning.Controls.VisionPro.ViewModels.Records;
using Cognex.Designer.DeepLearning.VisionPro;
using Cognex.VisionPro;
using BeldeVia.VisionPro;
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;

namespace Cognex.Designer.DeepLearning.Controls.VisionPro.ViewModels
{
    /// <summary>
    /// Record editor user control view model
    /// </summary>
    public class DeepLearningRecordEditorViewModel : INotifyPropertyChanged
    {
        private ICogRecord _selectedRecord;
		/// <summary>
		/// Group 1 is the block name and group 2 the view name; "Camera - View2" gives "Camera" and
		/// "View2", and the greedy first group makes "A - B - View1" give "A - B".
		/// </summary>
		private static Regex _viewAnnotationMatcher = new Regex("(.+) - (View\\d+)",RegexOptions.Compiled);
        /// <summary>
        /// Initializes a new instance of the <see cref="DeepLearningRecordEditorViewModel"/> class.
        /// </summary>
        /// <param name="subject">The sub task.</param>
        public DeepLearningRecordEditorViewModel(DeepLearningVisionProSubTask subject)
        {
            SubTask = subject;
            RecordTree = new DeepLearningRecordTreeViewModel();
            SelectableRecords = new ObservableCollection<ICogRecord>();
            // Every tree property change rewrites the sub task's configuration.
            RecordTree.PropertyChanged += SaveConfiguration;
        }

        private void SaveConfiguration(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Without both a sub task and a selection the change is ignored.
            if (SubTask != null && SelectedRecord != null)
                //Set record configuration in the Block for use at run time
                SubTask.OverallRecordConfiguration = new RecordConfiguration(SelectedRecord);
        }

        /// <summary>
        /// Gets the record tree.
        /// </summary>
        public DeepLearningRecordTreeViewModel RecordTree { get; }

        /// <summary>
        /// Gets the sub task.
        /// </summary>
        public DeepLearningVisionProSubTask SubTask { get; set; }

        public ICogRecord SelectedRecord
        {
            get { return _selectedRecord; }
            set
            {
                // Pan and size are updated before the notifications, so handlers that zoom read
                // the new values.
                _selectedRecord = value;
                UpdateDisplayParametersForRecord(_selectedRecord);
                RaisePropertyChanged(nameof(SelectedRecord));
                RaisePropertyChanged(nameof(CanSelectRecords));
            }
        }

        private void UpdateDisplayParametersForRecord(ICogRecord selectedRecord)
        {
            
			// Records whose annotation does not match keep the previous pan and size values.
			if (_selectedRecord != null && _viewAnnotationMatcher.IsMatch(selectedRecord.Annotation))
            {
                var match = _viewAnnotationMatcher.Match(selectedRecord.Annotation);
                var toolName = match.Groups[1].Value;
                var viewName = match.Groups[2].Value;
                // The first block with the tool name is used, and the view is looked up by name in
                // its ViewTags; with no matching block, viewTag is null and nothing changes.
                var viewTag = SubTask.ChildDeepLearningBlocks.Where(toolBlock => toolBlock.Name == toolName)
                    .Select(toolBlock => new {toolBlock,visionProBehavior = toolBlock.ProductSpecificBehavior as VisionProBlockBehavior})
                    .Select(e=>e.visionProBehavior.ViewTags[viewName])
                    .FirstOrDefault();
                if (viewTag != null)
                {
                    SelectedPanX = (double)viewTag.PanXTag.GetValue();
                    SelectedPanY = (double)viewTag.PanYTag.GetValue();
                    SelectedWidth = (double)viewTag.WidthTag.GetValue();
                    SelectedHeight = (double)viewTag.HeightTag.GetValue();
                }
            }
        }
        /// <summary>
        /// Set only by UpdateDisplayParametersForRecord and not notified; readers pick them up on a
        /// SelectedRecord change.
        /// </summary>
        public double SelectedPanX { get; private set; }
        public double SelectedPanY { get; private set; }
        public double SelectedWidth { get; private set; }
        public double SelectedHeight { get; private set; }
        public ObservableCollection<ICogRecord> SelectableRecords { get; }

        /// <summary>
        /// Its change is raised only together with SelectedRecord.
        /// </summary>
        public bool CanSelectRecords => SelectableRecords.Count > 0;

        public void UpdateRecords()
        {
            SelectableRecords.Clear();

            if (SubTask != null)
            {
                if (SubTask.OverallRecord != null)
                {
                    SelectableRecords.Add(SubTask.OverallRecord);
                    // The overall record is selected before the view records are added, so it
                    // always comes first in the list.
                    SelectedRecord = SubTask.OverallRecord;
                }

                foreach (var toolBlock in SubTask.ChildDeepLearningBlocks)
                {
                    var visionProBehavior = toolBlock.ProductSpecificBehavior as VisionProBlockBehavior;
                    // Blocks without this behavior add no records.
                    if (visionProBehavior != null)
                    {
                        foreach (var viewTag in visionProBehavior.ViewTags.Values
                            .Where(tags => !tags.Cleared))
                        {
                            // Each non-cleared view adds the record held in its RecordTag.
                            SelectableRecords.Add((ICogRecord)viewTag.RecordTag.GetValue());
                        }
                    }
                }
            }
        }

        [SuppressMessage("ReSharper", "ExplicitCallerInfoArgument")]
        internal void RaisePropertyChanged(string prop)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
