/*
 * Wraps a single green view record and adds tag commands: show or hide all tags, show the best
 * tag, and show the tags that pass a threshold. The constructor subscribes to each of the view's
 * tags present at construction. A GraphicsVisible change on any tag re-raises IsHidingAllTags. The
 * threshold command takes its value from the command parameter. Cleanup removes the tag
 * subscriptions before running the ViewRecordViewModel cleanup.
 */
using System.ComponentModel;
using System.Linq;
using Cognex.Designer.UI.Utils;
using BeldeVia.VisionPro;

namespace Cognex.Designer.DeepLearning.Controls.VisionPro.ViewModels.Records
{
    public class GreenViewRecordViewModel : ViewRecordViewModel
    {
        public GreenViewRecordViewModel(GreenViewRecord record, DeepLearningRecordViewModel parent) : base(record, parent)
        {
            // Add event handlers for the tag records to trigger the hide all bool change preview when any individual 
            // tag is changed via a subrecord selection dropdown
            foreach (TagRecord tagRecord in record.Tags)
            {
                tagRecord.PropertyChanged += TagRecordOnPropertyChanged;
            }
        }
        /// <summary>
        /// Casts the base Record back to the green view type used by the tag members below.
        /// </summary>
        public GreenViewRecord GreenViewRecord => Record as GreenViewRecord;
        
        public RelayCommand ShowHideTagsCommand
        {
            get { return new RelayCommand(x => DoShowHideTags()); }
        }
        
        public RelayCommand ShowBestTagCommand
        {
            get { return new RelayCommand(x => DoShowBestTag()); }
        }
        
        public RelayCommand<double> ShowQualifyingTagsCommand
        {
            // The bound command parameter goes straight through as the threshold, unchecked.
            get { return new RelayCommand<double>(DoShowQualifyingTags); }
        }
        
        /// <summary>
        /// True when the view has no tags, since All over an empty sequence returns true.
        /// </summary>
        public bool IsHidingAllTags => GreenViewRecord.Tags.All(tag => !tag.GraphicsVisible);
        
        private void TagRecordOnPropertyChanged(
            object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            const string graphicsVisibilityProperty = nameof(TagRecord.GraphicsVisible);
            if (propertyChangedEventArgs.PropertyName == graphicsVisibilityProperty)
            {
                RaisePropertyChanged(nameof(IsHidingAllTags));
            }
        }

        public void DoShowHideTags()
        {
            // Passes true only when every tag of this view is hidden.
            GreenViewRecord.SetTagGraphicsVisibility(IsHidingAllTags);
        }
        
        public void DoShowBestTag()
        {
            // Which tag counts as best is decided inside GreenViewRecord.ShowBestTag.
            GreenViewRecord.ShowBestTag();
        }

        public void DoShowQualifyingTags(double threshold)
        {
            // The threshold comparison itself happens inside ShowAllTagsAboveThreshold.
            GreenViewRecord.ShowAllTagsAboveThreshold(threshold);
        }

        public override void CleanupEventHandlersForSelfAndChildren()
        {
            // Remove any event handlers added in the constructor
            foreach (TagRecord tagRecord in GreenViewRecord.Tags)
            {
                // Undoes the constructor's subscriptions on the tags as they are now.
                tagRecord.PropertyChanged -= TagRecordOnPropertyChanged;
            }
            
            // Runs last so the base classes detach their listeners and recurse into the children.
            base.CleanupEventHandlersForSelfAndChildren();
        }
    }
}
