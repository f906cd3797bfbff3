/*
 * Wraps a blue tool record for the record tree and adds show/hide commands for the features and
 * models in each of its views. The constructor subscribes to every feature and model record
 * present at that moment. Those handlers re-raise IsHidingAllFeatures or IsHidingAllModels when a
 * record's GraphicsVisible changes, so bound controls refresh even when visibility is changed from
 * somewhere other than these commands. Each command passes the current hiding state to the tool
 * record's setter. CleanupEventHandlersForSelfAndChildren detaches these handlers first, then the
 * base ones.
 */
using System.ComponentModel;
using System.Linq;
using Cognex.Designer.UI.Utils;
using BeldeVia.VisionPro;

namespace Cognex.Designer.DeepLearning.Controls.VisionPro.ViewModels.Records
{
    public class BlueToolRecordViewModel : ToolRecordViewModel
    {
        public BlueToolRecordViewModel(BlueToolRecord record, DeepLearningRecordViewModel parent) : base(record, parent)
        {
            // Add event handlers for each hideable records in the views to trigger the hide all bool change preview
            // when any individual sub-record item is changed via a subrecord selection list
            foreach (BlueViewRecord view in record.Views)
            {
                foreach (FeatureRecord featureRecord in view.Features)
                {
                    featureRecord.PropertyChanged += FeatureRecordOnPropertyChanged;
                }
                foreach (ModelRecord modelRecord in view.Models)
                {
                    modelRecord.PropertyChanged += ModelRecordOnPropertyChanged;
                }
            }
        }
        
        /// <summary>
        /// Casts the base Record back to the blue tool type used by the feature and model members
        /// below.
        /// </summary>
        public BlueToolRecord BlueToolRecord => Record as BlueToolRecord;

        public RelayCommand ShowHideFeaturesCommand
        {
            // A new RelayCommand is built on every read of this property, and it has no
            // can-execute check.
            get { return new RelayCommand(x => DoShowHideFeatures()); }
        }
        
        public RelayCommand ShowHideModelsCommand
        {
            get { return new RelayCommand(x => DoShowHideModels()); }
        }

        public bool IsHidingAllFeatures
        {
            get
            {
                // Starts true and is ANDed once per view, so no views, or views without features,
                // give true. Example: view A with both features hidden gives true, view B with one
                // visible feature gives false, and true & false leaves false.
                bool allFeaturesAreHidden = true;
                foreach (BlueViewRecord blueView in BlueToolRecord.Views)
                {
                    allFeaturesAreHidden &= blueView.Features.All(feature => !feature.GraphicsVisible);
                }

                return allFeaturesAreHidden;
            }
        }
        
        private void FeatureRecordOnPropertyChanged(
            object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // nameof yields the plain string "GraphicsVisible", which is compared with the raised
            // name; all other property changes are ignored.
            const string graphicsVisibilityProperty = nameof(FeatureRecord.GraphicsVisible);
            if (propertyChangedEventArgs.PropertyName == graphicsVisibilityProperty)
            {
                RaisePropertyChanged(nameof(IsHidingAllFeatures));
            }
        }
        
        public bool IsHidingAllModels
        {
            get
            {
                // Same per-view AND as IsHidingAllFeatures but over models, and likewise true when
                // there are no models.
                bool allModelsAreHidden = true;
                foreach (BlueViewRecord blueView in BlueToolRecord.Views)
                {
                    allModelsAreHidden &= blueView.Models.All(model => !model.GraphicsVisible);
                }

                return allModelsAreHidden;
            }
        }
        
        private void ModelRecordOnPropertyChanged(
            object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            const string graphicsVisibilityProperty = nameof(ModelRecord.GraphicsVisible);
            if (propertyChangedEventArgs.PropertyName == graphicsVisibilityProperty)
            {
                RaisePropertyChanged(nameof(IsHidingAllModels));
            }
        }

        private void DoShowHideFeatures()
        {
            // Passes true only when every feature in every view is hidden, and false as soon as
            // any one is visible.
            BlueToolRecord.SetFeatureGraphicsVisibility(IsHidingAllFeatures);
        }
        
        private void DoShowHideModels()
        {
            // Passes true only when every model in every view is hidden.
            BlueToolRecord.SetModelGraphicsVisibility(IsHidingAllModels);
        }

        public override void CleanupEventHandlersForSelfAndChildren()
        {
            // Remove any event handlers added in the constructor
            foreach (BlueViewRecord blueView in BlueToolRecord.Views)
            {
                // Walks the views as they are now, undoing the constructor's subscriptions one for
                // one.
                foreach (FeatureRecord featureRecord in blueView.Features)
                {
                    featureRecord.PropertyChanged -= FeatureRecordOnPropertyChanged;
                }
                foreach (ModelRecord modelRecord in blueView.Models)
                {
                    modelRecord.PropertyChanged -= ModelRecordOnPropertyChanged;
                }
            }
            
            // Runs last so the base removes its own record listener and recurses into the child
            // view models.
            base.CleanupEventHandlersForSelfAndChildren();
        }
    }
}
