/*
 * Drives the deployed tweaking view model's open and save commands on one sub task backed by a
 * local training control. The archive is written to disk and opened into a training workspace. The
 * archive file is then deleted and written again by the save. A deployment status that always
 * reports deployed is registered before the view model is built.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using BeldeVia;
using Cognex.Designer.DeepLearning;
using Cognex.Designer.DeepLearning.Controls.VisionPro.ViewModels;
using Cognex.Designer.DeepLearning.Internal.Devices;
using Cognex.Designer.VisionPro.Interfaces;
using Cognex.ServiceLocator;
using Xunit;

namespace RalteFen.Tests
{
    /// <summary>
    /// The deployed tweaking element's commands on a sub task with local training and runtime controls.
    /// </summary>
    public class DeployedTweakingTests
    {
        private sealed class Deployed : IDeploymentStatus
        {
            /// <summary>
            /// Always true, so the commands are used in their deployed state.
            /// </summary>
            public bool IsDeployed => true;
        }

        [Fact]
        public void OpensTheArchiveAndSavesTheWorkspace()
        {
            // Registered in the global locator before any view model is created.
            Locator.Current.Register<IDeploymentStatus>(new Deployed());
            var directory = ServiceHelper.TemporaryDirectory();
            var archive = Path.Combine(directory, "parts.vwsa");
            File.WriteAllText(archive, ObjectModelTests.Archive);
            var training = new BeldeVia.Training.Local.Control(new BeldeVia.Training.Local.LibraryAccess(new BeldeVia.Training.Local.WorkspaceDirectory { Path = Path.Combine(directory, "training") }), GpuMode.OFF, new List<string>(), false);
            var subTask = new DeepLearningSubTaskBase("parts", archive, Path.Combine(directory, "parts.vrws"), new ComputeDevice<BeldeVia.Training.IControl>(training), null);
            var viewModel = new DeployedTweakingViewModel { Blocks = new List<DeepLearningBlockBase> { new DeepLearningBlockBase("Analyze", subTask, null) } };

            // Nothing is open yet, so save is unavailable and open is available.
            Assert.False(viewModel.SaveWorkspaceCommand.CanExecute(null));
            Assert.True(viewModel.OpenWorkspaceCommand.CanExecute(null));
            viewModel.OpenWorkspaceCommand.Execute(null);
            Assert.True(subTask.TrainingWorkspace.IsOpen);
            // Once the workspace is open, the open command is disabled, so it cannot be opened
            // twice.
            Assert.False(viewModel.OpenWorkspaceCommand.CanExecute(null));

            // Deleting the archive means the final check can only pass if the save wrote a new
            // file.
            File.Delete(archive);
            var saved = new ManualResetEvent(false);
            // The test treats Busy returning to false as the sign that the save has finished.
            viewModel.PropertyChanged += (o, a) =>
            {
                if (a.PropertyName == nameof(viewModel.Busy) && !viewModel.Busy)
                {
                    saved.Set();
                }
            };
            viewModel.SaveWorkspaceCommand.Execute(null);
            Assert.True(saved.WaitOne(10000));
            Assert.False(subTask.TrainingWorkspace.IsModified);
            // The rewritten archive contains the block's tool name, and the save cleared
            // IsModified.
            Assert.Contains("Analyze", File.ReadAllText(archive));
        }
    }
}
