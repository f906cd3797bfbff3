/*
 * Builds a fixed tree of result records: an overall record holding Red, Blue and Green tool
 * records with their views and results. It then checks the view models that the record tree and
 * the editor create for this tree. The commands under test set GraphicsVisible on records, toggle
 * hiding states on view models, swap the displayed image for the heat map, and store hidden
 * records in the sub task's configuration. xUnit creates a new instance for each test, so every
 * test starts from the records built in the constructor.
 */
using System.Collections.Generic;
using System.Linq;
using BeldeVia.VisionPro;
using BeldeVia.VisionPro.Records;
using Cognex.Designer.DeepLearning;
using Cognex.Designer.DeepLearning.Controls.VisionPro.ViewModels;
using Cognex.Designer.DeepLearning.Controls.VisionPro.ViewModels.Records;
using Cognex.Designer.DeepLearning.VisionPro;
using Cognex.VisionPro;
using Xunit;

namespace RalteFen.Tests
{
    /// <summary>
    /// The record editor's view models on the suite's VisionPro records.
    /// </summary>
    public class RecordViewModelTests
    {
        /// <summary>
        /// The same image is shared by every tool record and the overall record, so the tests
        /// compare the displayed image by reference.
        /// </summary>
        private readonly CogImage8Grey image = new CogImage8Grey(800, 600);
        private readonly CogImage8Grey heatMap = new CogImage8Grey(800, 600);
        /// <summary>
        /// Kept as fields so that tests can read GraphicsVisible on these exact records after
        /// running commands.
        /// </summary>
        private readonly RegionRecord region = new RegionRecord("Defect", 0.9);
        private readonly RedViewRecord redView1;
        private readonly RedViewRecord redView2;
        private readonly FeatureRecord feature = new FeatureRecord("Hole", 0.8);
        private readonly ModelRecord model = new ModelRecord("Pattern", 0.7);
        /// <summary>
        /// With scores of 0.7 and 0.2, good is the best tag, and a threshold of 0.1 also lets bad
        /// qualify.
        /// </summary>
        private readonly TagRecord good = new TagRecord("good", 0.7);
        private readonly TagRecord bad = new TagRecord("bad", 0.2);
        private readonly GreenViewRecord greenView;
        private readonly RedToolRecord red;
        private readonly ICogRecord overall;

        public RecordViewModelTests()
        {
            redView1 = new RedViewRecord("Analyze - View1", new[] { region });
            redView2 = new RedViewRecord("Analyze - View2", new[] { new RegionRecord("Scratch", 0.5) });
            red = new RedToolRecord("Analyze", image, heatMap, new[] { redView1, redView2 });
            var blue = new BlueToolRecord("Locate", image, new[] { new BlueViewRecord("Locate - View1", new ResultRecord[] { feature, model }) });
            greenView = new GreenViewRecord("Classify - View1", new[] { good, bad });
            var green = new GreenToolRecord("Classify", image, new[] { greenView });
            // The tool records are ordered Red, Blue, Green, which the tests rely on when they
            // pick First, ElementAt(1) and Last.
            overall = new CogRecord("Overall", image, new ICogRecord[] { red, blue, green });
        }

        /// <summary>
        /// The tree wraps the overall record in a single root view model whose sub records are the
        /// tools.
        /// </summary>
        private DeepLearningRecordViewModel Root(DeepLearningRecordTreeViewModel tree)
        {
            tree.UpdateRootRecord(overall);
            return tree.SubRecords.Single();
        }

        [Fact]
        public void TheTreeGetsAViewModelForEachRecordType()
        {
            var tree = new DeepLearningRecordTreeViewModel();
            var root = Root(tree);
            Assert.Same(image, tree.ImageToDisplay);
            // Each record type gets its own view model type: Red views get the general
            // ViewRecordViewModel, and Green views get their own specialized one.
            Assert.Equal(new[] { typeof(RedToolRecordViewModel), typeof(BlueToolRecordViewModel), typeof(GreenToolRecordViewModel) }, root.SubRecords.Select(r => r.GetType()));
            Assert.IsType<ViewRecordViewModel>(root.SubRecords.First().SubRecords.First());
            Assert.IsType<GreenViewRecordViewModel>(root.SubRecords.Last().SubRecords.Single());
            // Passing null clears both the sub records and the displayed image.
            tree.UpdateRootRecord(null);
            Assert.Empty(tree.SubRecords);
            Assert.Null(tree.ImageToDisplay);
        }

        [Fact]
        public void RedCommandsToggleDefectRegionsAndTheHeatMap()
        {
            var tree = new DeepLearningRecordTreeViewModel();
            var changes = new List<string>();
            var redViewModel = (RedToolRecordViewModel)Root(tree).SubRecords.First();
            // Subscribed after the tree is built, so only property changes caused by the commands
            // are recorded.
            tree.PropertyChanged += (o, a) => changes.Add(a.PropertyName);

            // The command toggles: the first run hides the defect regions and the second shows
            // them again.
            redViewModel.ShowHideDefectRegionsCommand.Execute(null);
            Assert.True(redViewModel.IsHidingAllDefectRegions);
            redViewModel.ShowHideDefectRegionsCommand.Execute(null);
            Assert.True(region.GraphicsVisible);

            redViewModel.ShowHideHeatmapCommand.Execute(null);
            Assert.True(redViewModel.IsShowingHeatmap);
            // Showing the heat map replaces the displayed image and raises PropertyChanged for
            // ImageToDisplay; hiding it puts the tool's image back.
            Assert.Same(heatMap, tree.ImageToDisplay);
            Assert.Contains(nameof(tree.ImageToDisplay), changes);
            redViewModel.ShowHideHeatmapCommand.Execute(null);
            Assert.False(redViewModel.IsShowingHeatmap);
            Assert.Same(image, tree.ImageToDisplay);
        }

        [Fact]
        public void ToolAndViewCommandsShowAndHideTheirGraphics()
        {
            var root = Root(new DeepLearningRecordTreeViewModel());
            var redViewModel = (RedToolRecordViewModel)root.SubRecords.First();
            var blueViewModel = (BlueToolRecordViewModel)root.SubRecords.ElementAt(1);

            ((ViewRecordViewModel)redViewModel.SubRecords.Last()).HideOtherViewsCommand.Execute(null);
            // Hiding the other views from View2 hides View1 and its region but leaves View2
            // visible.
            Assert.False(redView1.GraphicsVisible || region.GraphicsVisible);
            Assert.True(redView2.GraphicsVisible);
            // Hiding views leaves the ROI state untouched; only its own command sets it.
            Assert.False(redViewModel.IsHidingAllROIs);
            redViewModel.ShowHideROIsCommand.Execute(null);
            Assert.True(redViewModel.IsHidingAllROIs);

            // Features and models are toggled separately, and after both commands neither result
            // record is visible.
            blueViewModel.ShowHideFeaturesCommand.Execute(null);
            blueViewModel.ShowHideModelsCommand.Execute(null);
            Assert.False(feature.GraphicsVisible || model.GraphicsVisible);
            Assert.True(blueViewModel.IsHidingAllFeatures && blueViewModel.IsHidingAllModels);

            // The self-and-children toggle hides everything on its first run; the second run shows
            // everything again, including the feature hidden above.
            blueViewModel.ShowHideSelfAndChildrenCommand.Execute(null);
            Assert.True(blueViewModel.IsHidingSelfAndAllChildren);
            blueViewModel.ShowHideSelfAndChildrenCommand.Execute(null);
            Assert.True(feature.GraphicsVisible);
            Assert.False(blueViewModel.IsHidingSelfAndAllChildren);
        }

        [Fact]
        public void GreenCommandsChooseTheTagsShown()
        {
            var greenTool = (GreenToolRecordViewModel)Root(new DeepLearningRecordTreeViewModel()).SubRecords.Last();
            var view = (GreenViewRecordViewModel)greenTool.SubRecords.Single();

            // Showing the best tag leaves only good, the highest score, visible.
            view.ShowBestTagCommand.Execute(null);
            Assert.True(good.GraphicsVisible);
            Assert.False(bad.GraphicsVisible);
            // The argument is a minimum score: 0.1 is below bad's 0.2, so bad is shown as well.
            view.ShowQualifyingTagsCommand.Execute(0.1);
            Assert.True(bad.GraphicsVisible);
            greenTool.ShowHideTagsCommand.Execute(null);
            // Hiding tags from the tool marks both the tool and its view as hiding all tags.
            Assert.True(view.IsHidingAllTags && greenTool.IsHidingAllTags);

            // A view model made for a lone tag record has a show/hide command that cannot run.
            var tag = DeepLearningRecordViewModel.CreateViewModel(good);
            Assert.False(tag.ShowHideSelfCommand.CanExecute(null));
        }

        [Fact]
        public void TheEditorListsTheRecordsAndZoomsToTheSelectedView()
        {
            // The sub task holds the overall record, and the block behavior below supplies view
            // tags for each view name.
            var subTask = new DeepLearningVisionProSubTask("parts", null, null, null, null) { OverallRecord = overall };
            var behavior = new VisionProBlockBehavior();
            var tags = new ViewTags();
            tags.RecordTag.Value = redView1;
            tags.PanXTag.Value = 10.0;
            tags.PanYTag.Value = 20.0;
            tags.WidthTag.Value = 400.0;
            tags.HeightTag.Value = 300.0;
            // View1 carries a record plus a pan and size; View2 is cleared and adds nothing to the
            // editor's list.
            behavior.ViewTags["View1"] = tags;
            behavior.ViewTags["View2"] = new ViewTags { Cleared = true };
            subTask.ChildDeepLearningBlocks.Add(new DeepLearningBlockBase("Analyze", subTask, behavior));

            var editor = new DeepLearningRecordEditorViewModel(subTask);
            editor.UpdateRecords();
            // The selectable records are the overall record followed by the tagged view record,
            // and the overall record is selected first.
            Assert.Equal(new ICogRecord[] { overall, redView1 }, editor.SelectableRecords);
            Assert.Same(overall, editor.SelectedRecord);

            editor.SelectedRecord = redView1;
            // Selecting View1's record exposes the pan and size stored in its tags.
            Assert.Equal(new[] { 10.0, 20.0, 400.0, 300.0 }, new[] { editor.SelectedPanX, editor.SelectedPanY, editor.SelectedWidth, editor.SelectedHeight });

            editor.RecordTree.UpdateRootRecord(redView1);
            var view = editor.RecordTree.SubRecords.Single();
            view.ShowHideSelfCommand.Execute(null);
            // Hiding a view through the editor's tree stores its name in the sub task's hidden
            // records.
            Assert.Equal(new[] { "Analyze - View1" }, subTask.OverallRecordConfiguration.HiddenRecords);
        }
    }
}
