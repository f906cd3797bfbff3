/*
 * Wraps a green tool record and adds one command that shows or hides the tags of all its views
 * together. The constructor subscribes to each tag present at construction. A GraphicsVisible
 * change on any tag re-raises IsHidingAllTags, so bindings stay current when a tag is toggled
 * somewhere else. The cleanup override removes those subscriptions and then runs the base cleanup.
 */
using System.ComponentModel;
using System.Linq;
using Cognex.Designer.UI.Utils;
using BeldeVia.VisionPro;

namespace Cognex.Designer.DeepLearning.Controls.VisionPro.ViewModels.Records
{
    public class GreenToolRecordViewModel : ToolRecordViewModel
    {
        public GreenToolRecordViewModel(GreenToolRecord record, DeepLearningRecordViewModel parent) : base(record, parent)
        {
            // Add event handlers for the tag records in the views to trigger the hide all bool change preview when any
            // individual tag is changed via a subrecord selection dropdown
            foreach (var greenViewRecord in record.Views)
            {
                foreach (TagRecord tagRecord in greenViewRecord.Tags)
                {
                    tagRecord.PropertyChanged += TagRecordOnPropertyChanged;
                }
            }
        }

        /// <summary>
        /// Casts the base Record back to the green tool type used by the tag members below.
        /// </summary>
        public GreenToolRecord GreenToolRecord => Record as GreenToolRecord;
        
        public RelayCommand ShowHideTagsCommand
        {
            get { return new RelayCommand(x => DoShowHideTags()); }
        }
        
        public bool IsHidingAllTags
        {
            get
            {
                // ANDed once per view, so the result is true with no views or no tags. Example:
                // one view all hidden, another with one visible tag, gives true & false = false.
                var allTagsAreHidden = true;
                foreach (var greenView in GreenToolRecord.Views)
                {
                    allTagsAreHidden &= greenView.Tags.All(tag => !tag.GraphicsVisible);
                }

                return allTagsAreHidden;
            }
        }
        
        private void TagRecordOnPropertyChanged(
            object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Only the "GraphicsVisible" name triggers the refresh.
            const string graphicsVisibilityProperty = nameof(TagRecord.GraphicsVisible);
            if (propertyChangedEventArgs.PropertyName == graphicsVisibilityProperty)
            {
                RaisePropertyChanged(nameof(IsHidingAllTags));
            }
        }

        public void DoShowHideTags()
        {
            // Passes true only when every tag in every view is hidden.
            GreenToolRecord.SetTagGraphicsVisibility(IsHidingAllTags);
        }

        public override void CleanupEventHandlersForSelfAndChildren()
        {
            // Remove any event handlers added in the constructor
            foreach (GreenViewRecord greenView in GreenToolRecord.Views)
            {
                // Mirrors the constructor loop over the current views and tags.
                foreach (TagRecord tagRecord in greenView.Tags)
                {
                    tagRecord.PropertyChanged -= TagRecordOnPropertyChanged;
                }
            }
            
            // The base call detaches the record's own listener and recurses into the children.
            base.CleanupEventHandlersForSelfAndChildren();
        }
    }
}
