/*
 * Holds the root of the record view model tree and rebuilds that tree whenever a new root record
 * is supplied. UpdateRootRecord detaches from the previous root and builds a fresh tree through
 * DeepLearningRecordViewModel.CreateViewModel. It exposes that tree as the only item of
 * SubRecords. Changes to the root's Content are re-raised as ImageToDisplay, and changes to its
 * IsHidingSelfAndAllChildren are passed on under the same name. CleanupAllListenersInTree detaches
 * the record listeners held anywhere in the tree.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Cognex.Designer.UI.Utils;
using Cognex.VisionPro;

namespace Cognex.Designer.DeepLearning.Controls.VisionPro.ViewModels.Records
{
    public class DeepLearningRecordTreeViewModel : INotifyPropertyChanged
    {
        public DeepLearningRecordTreeViewModel()
        {
            SubRecords = new ObservableCollection<DeepLearningRecordViewModel>();
        }
        
        private DeepLearningRecordViewModel Root { get; set; }

        /// <summary>
        /// Null when no root is set or when the root's Content is not an ICogImage.
        /// </summary>
        public ICogImage ImageToDisplay => Root?.Content as ICogImage;

        /// <summary>
        /// Holds the root as its only item, or nothing when no root record is set.
        /// </summary>
        public ObservableCollection<DeepLearningRecordViewModel> SubRecords { get; }

        /// <summary>
        /// Plain auto-property, so setting it raises no change notification.
        /// </summary>
        public double MinimumTagThreshold { get; set; }

        public void UpdateRootRecord(ICogRecord rootRecord)
        {
            SubRecords.Clear();
            
            // Remove any old Root event handlers
            if (Root != null)
            {
                // Only this handler on the old root is removed here; the listeners inside the old
                // tree stay attached until CleanupAllListenersInTree is called on it.
                Root.PropertyChanged -= UpdateImageAndConfiguration;
            }
            
            // Rebuild the view model tree from the new root node
            if (rootRecord != null)
            {
                Root = DeepLearningRecordViewModel.CreateViewModel(rootRecord);
                Root.PropertyChanged += UpdateImageAndConfiguration;
                SubRecords.Add(Root);
            }
            else
            {
                Root = null;
            }
        }

        private void UpdateImageAndConfiguration(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // nameof is resolved at compile time, so these comparisons work even while Root is
            // null.
            if (propertyChangedEventArgs.PropertyName == nameof(Root.Content))
            {
                RaisePropertyChanged(nameof(ImageToDisplay));
            }
            
            // If the hide self and children changes notify that the tree is changing
            if (propertyChangedEventArgs.PropertyName == nameof(Root.IsHidingSelfAndAllChildren))
            {
                RaisePropertyChanged(nameof(Root.IsHidingSelfAndAllChildren));
            }
        }

        /// <summary>
        /// Cleanup event handlers for this node and all it's children
        /// </summary>
        public void CleanupAllListenersInTree()
        {
            Root?.CleanupEventHandlersForSelfAndChildren();
        }

        internal void RaisePropertyChanged(string prop)
        {
            // With no subscribers attached, nothing is raised.
            if (PropertyChanged != null) 
            { 
                PropertyChanged(this, new PropertyChangedEventArgs(prop)); 
            }
        }        
        
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
