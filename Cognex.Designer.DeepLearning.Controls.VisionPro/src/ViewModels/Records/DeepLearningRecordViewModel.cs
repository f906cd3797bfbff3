using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Cognex.Designer.UI.Utils;
using Cognex.VisionPro;
using BeldeVia.VisionPro;
using Record = BeldeVia.VisionPro.Records.Record;
using ViewRecord = BeldeVia.VisionPro.Records.ViewRecord;

namespace Cognex.Designer.DeepLearning.Controls.VisionPro.ViewModels.Records
{
    /// <summary>
    /// One node of the view model tree wrapping an ICogRecord. It tracks whether this record and
    /// its whole subtree have graphics hidden.
    /// </summary>
    public class DeepLearningRecordViewModel : INotifyPropertyChanged
    {
        private bool _isHidingSelfAndAllChildren;
        
        /// <summary>
        /// The first matching pattern wins, so GreenViewRecord is tested before ViewRecord. Record
        /// is the last typed case.
        /// </summary>
        public static DeepLearningRecordViewModel CreateViewModel(
            ICogRecord record,
            DeepLearningRecordViewModel parent = null)
        {
            DeepLearningRecordViewModel returnViewModel;
            
            // Create instances of the type specific view models to add the proper buttons and display info
            if (record is GreenViewRecord greenViewRecord)
            {
                returnViewModel = new GreenViewRecordViewModel(greenViewRecord, parent);
            }
            else if (record is ViewRecord viewRecord)
            {
                returnViewModel = new ViewRecordViewModel(viewRecord, parent);
            }
            else if (record is BlueToolRecord blueToolRecord)
            {
                returnViewModel = new BlueToolRecordViewModel(blueToolRecord, parent);
            }
            else if (record is RedToolRecord redToolRecord)
            {
                returnViewModel = new RedToolRecordViewModel(redToolRecord, parent);
            }
            else if (record is GreenToolRecord greenToolRecord)
            {
                returnViewModel = new GreenToolRecordViewModel(greenToolRecord, parent);
            }
            else if (record is Record deepLearningRecord)
            {
                returnViewModel = new DeepLearningRecordViewModel(deepLearningRecord, parent);
            }
            // Create a catch all for all other record types
            else
            {
                // Other record types are wrapped in a new Record, so every node built here has a
                // Record to work with.
                returnViewModel = new DeepLearningRecordViewModel(new Record(record), parent);
            }

            return returnViewModel;
        }

        public DeepLearningRecordViewModel(Record record, DeepLearningRecordViewModel parent)
        {
            Record = record;
            Parent = parent;

            // Create the view model tree for the entire record tree
            IEnumerable<DeepLearningRecordViewModel> childViewModels = record.SubRecords.Cast<ICogRecord>()
                .Select(subRecord => CreateViewModel(subRecord, this));
            // ToList runs the lazy Select once. Enumerating it again would otherwise create new
            // child view models each time.
            SubRecords = childViewModels.ToList();
            
            // Update the hide all self and children navigating up the tree to the root
            UpdateHideSelfAndAllChildren();
            
            // Listen for visiblility changes from a source other than the hide command so when one is changed via
            // something like a subrecord selection dropdown all the hide bool listeners can get updated
            DeepLearningRecord.PropertyChanged += DeepLearningRecordOnPropertyChanged;
        }

        private void DeepLearningRecordOnPropertyChanged(
            object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            const string graphicsVisibilityPropertyName = nameof(DeepLearningRecord.GraphicsVisible);
            // If the graphics visibility bool changes
            if (propertyChangedEventArgs.PropertyName == graphicsVisibilityPropertyName)
            {
                // Update hide self
                RaisePropertyChanged(nameof(IsHidingSelf));
                
                // Update the IsHidingSelfAndAllChildren
                UpdateHideSelfAndAllChildrenForSubtree();
            }
        }
        
        public string Annotation => Record.Annotation;

        public ICogRecord Record { get; }

        public object Content
        {
            get
            {
                return Record.Content;
            }
            set
            {
                Record.Content = value;
                // value must not be null. GetType would throw after Content has already been
                // assigned.
                Record.ContentType = value.GetType();
                // The tree listens for this name to refresh ImageToDisplay.
                this.RaisePropertyChanged(nameof(Content));
            }
        }
        
        public Record DeepLearningRecord => Record as Record;

        public DeepLearningRecordViewModel Parent { get; }

        public IReadOnlyCollection<DeepLearningRecordViewModel> SubRecords { get; }
        
        #region Reset Commands

        public RelayCommand ShowHideSelfCommand
        {
            get { return new RelayCommand(x => DoShowHideSelf(), y => CanHideGraphics()); }
        }
        
        public RelayCommand ShowHideSelfAndChildrenCommand
        {
            get { return new RelayCommand(x => DoShowHideSelfAndChildren(), y => CanHideGraphics()); }
        }

        #endregion

        #region Hide All Bools

        // The records own graphics visible bool
        public bool IsHidingSelf => !(DeepLearningRecord.GraphicsVisible && DeepLearningRecord.HasGraphics);

        // Whether this node has the bool to hide AND all children have the bool to hide
        public bool IsHidingSelfAndAllChildren
        {
            get { return _isHidingSelfAndAllChildren; }
            // The setter raises a change every time, even if the value is unchanged, so each
            // ancestor notifies during an upward walk.
            private set
            {
                _isHidingSelfAndAllChildren = value;
                RaisePropertyChanged(nameof(IsHidingSelfAndAllChildren));
            }
        }

        /// <summary>
        /// Calculate whether this node and all children are hidden from this level down
        /// </summary>
        protected void UpdateHideSelfAndAllChildren()
        {
            //  Check if all children nodes (using recursion) are hiding themselves and all their children
            bool childrenAllHiding = SubRecords.All(subRecord => subRecord.IsHidingSelfAndAllChildren);

            // This next bit is the "Root" level comparison
            IsHidingSelfAndAllChildren = IsHidingSelf & childrenAllHiding;
        }

        /// <summary>
        /// Recalculate from this node to the root notify each node if it's hiding state was updated
        /// </summary>
        protected void UpdateHideSelfAndAllChildrenForSubtree()
        {
            UpdateHideSelfAndAllChildren();

            Parent?.UpdateHideSelfAndAllChildrenForSubtree();
        }

        #region Execute Reset

        public void DoShowHideSelf()
        {
            // The argument is true only when this record is currently counted as hidden.
            DeepLearningRecord?.SetGraphicVisibility(IsHidingSelf);
        }

        public void DoShowHideSelfAndChildren()
        {
            // Uses the cached subtree value, which is kept current by the property change
            // handlers.
            DeepLearningRecord?.SetGraphicVisibilityForSelfAndSubRecords(IsHidingSelfAndAllChildren);
        }

        #endregion

        #endregion
        
        private bool CanHideGraphics()
        {
            // If this record is a deep learning record and is NOT a Tag record
            if (DeepLearningRecord != null)
            {
                // Tag records get neither self command enabled.
                return !(DeepLearningRecord is TagRecord);
            }

            return false;
        }
        
        /// <summary>
        /// Cleanup event handlers for this node and all it's children
        /// </summary>
        public virtual void CleanupEventHandlersForSelfAndChildren()
        {
            // Remove any event handlers added in the constructor
            DeepLearningRecord.PropertyChanged -= DeepLearningRecordOnPropertyChanged;
            
            // Go through all the children doing the same
            foreach (DeepLearningRecordViewModel child in SubRecords)
            {
                child.CleanupEventHandlersForSelfAndChildren();
            }
        }
        
        internal void RaisePropertyChanged(string prop)
        { 
            if (PropertyChanged != null) 
            { 
                PropertyChanged(this, new PropertyChangedEventArgs(prop)); 
            }
        }        
        
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
