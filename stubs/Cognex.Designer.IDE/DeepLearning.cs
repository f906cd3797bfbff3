// Stand-in for the Cognex Designer's deep-learning tasks: a sub task holds a deployed workspace (its
// archive, its runtime archive, the training and runtime devices), and its blocks are the tools of
// that workspace. Training and runtime work goes through the suite's real workspaces.
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using BeldeVia.VisionPro;
using Cognex.Designer.DeepLearning.Internal.Devices;
using Cognex.VisionPro;

namespace Cognex.Designer.DeepLearning
{
    /// <summary>
    /// A deployed deep-learning workspace of the project.
    /// </summary>
    public interface IDeepLearningSubTask
    {
        /// <summary>
        /// The name of the workspace on the training and runtime devices.
        /// </summary>
        string WorkspaceName { get; }

        /// <summary>
        /// Where the training workspace's archive (".vwsa") is kept.
        /// </summary>
        string TrainingWorkspaceArchivePath { get; }

        /// <summary>
        /// Where the runtime workspace's archive is kept.
        /// </summary>
        string RuntimeWorkspacePath { get; }

        ComputeDevice TrainingDevice { get; }

        ComputeDevice RuntimeDevice { get; }

        /// <summary>
        /// The workspace on the training device, once it is there.
        /// </summary>
        BeldeVia.Training.IWorkspace TrainingWorkspace { get; }

        /// <summary>
        /// Saves the training workspace and writes its archive.
        /// </summary>
        void SaveWorkspace();

        /// <summary>
        /// Writes the runtime archive of the training workspace.
        /// </summary>
        void UpdateRuntimeWorkspace();
    }

    /// <summary>
    /// A sub task of the project.
    /// </summary>
    public class DeepLearningSubTaskBase : IDeepLearningSubTask, INotifyPropertyChanged
    {
        public DeepLearningSubTaskBase(string workspaceName, string trainingWorkspaceArchivePath, string runtimeWorkspacePath, ComputeDevice trainingDevice, ComputeDevice runtimeDevice)
        {
            WorkspaceName = workspaceName;
            TrainingWorkspaceArchivePath = trainingWorkspaceArchivePath;
            RuntimeWorkspacePath = runtimeWorkspacePath;
            TrainingDevice = trainingDevice;
            RuntimeDevice = runtimeDevice;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string WorkspaceName { get; }

        public string TrainingWorkspaceArchivePath { get; }

        public string RuntimeWorkspacePath { get; }

        public ComputeDevice TrainingDevice { get; }

        public ComputeDevice RuntimeDevice { get; }

        public BeldeVia.Training.IWorkspace TrainingWorkspace =>
            (TrainingDevice as ComputeDevice<BeldeVia.Training.IControl>)?.Control.Workspaces.FirstOrDefault(w => w.DisplayName == WorkspaceName);

        public void SaveWorkspace()
        {
            TrainingWorkspace.Save(false);
            using (var file = File.Create(TrainingWorkspaceArchivePath))
            {
                TrainingWorkspace.Export(true).CopyTo(file);
            }
        }

        public void UpdateRuntimeWorkspace()
        {
            using (var file = File.Create(RuntimeWorkspacePath))
            {
                TrainingWorkspace.ExportRuntimeWorkspace().CopyTo(file);
            }
        }

        protected void RaisePropertyChanged(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }

    /// <summary>
    /// A block of a sub task: one tool of the workspace.
    /// </summary>
    public class DeepLearningBlockBase
    {
        public DeepLearningBlockBase(string name, IDeepLearningSubTask parentSubTask, object productSpecificBehavior)
        {
            Name = name;
            ParentSubTask = parentSubTask;
            ProductSpecificBehavior = productSpecificBehavior;
        }

        public string Name { get; }

        public IDeepLearningSubTask ParentSubTask { get; }

        /// <summary>
        /// What the block does for the product it runs in, such as its VisionPro records.
        /// </summary>
        public object ProductSpecificBehavior { get; }
    }
}

namespace Cognex.Designer.DeepLearning.Internal.Devices
{
    /// <summary>
    /// A device a sub task trains or runs on.
    /// </summary>
    public abstract class ComputeDevice
    {
    }

    /// <summary>
    /// A device and the suite's control of it.
    /// </summary>
    public class ComputeDevice<T> : ComputeDevice
    {
        public ComputeDevice(T control)
        {
            Control = control;
        }

        public T Control { get; }
    }
}

namespace Cognex.Designer.DeepLearning.VisionPro
{
    /// <summary>
    /// A sub task run in VisionPro: the record tree of its last run and what it shows.
    /// </summary>
    public class DeepLearningVisionProSubTask : DeepLearningSubTaskBase
    {
        private ICogRecord overallRecord;

        public DeepLearningVisionProSubTask(string workspaceName, string trainingWorkspaceArchivePath, string runtimeWorkspacePath, ComputeDevice trainingDevice, ComputeDevice runtimeDevice)
            : base(workspaceName, trainingWorkspaceArchivePath, runtimeWorkspacePath, trainingDevice, runtimeDevice)
        {
        }

        public ICogRecord OverallRecord
        {
            get { return overallRecord; }
            set
            {
                overallRecord = value;
                RaisePropertyChanged(nameof(OverallRecord));
            }
        }

        public RecordConfiguration OverallRecordConfiguration { get; set; }

        public List<DeepLearningBlockBase> ChildDeepLearningBlocks { get; } = new List<DeepLearningBlockBase>();
    }

    /// <summary>
    /// A block's VisionPro records: the tags of each of its views, by view name ("View1", ...).
    /// </summary>
    public class VisionProBlockBehavior
    {
        public Dictionary<string, ViewTags> ViewTags { get; } = new Dictionary<string, ViewTags>();
    }

    /// <summary>
    /// The tags one view writes at each run: its record, and the pan and size of the view in the image.
    /// </summary>
    public class ViewTags
    {
        public Tag RecordTag { get; } = new Tag();
        public Tag PanXTag { get; } = new Tag();
        public Tag PanYTag { get; } = new Tag();
        public Tag WidthTag { get; } = new Tag();
        public Tag HeightTag { get; } = new Tag();

        /// <summary>
        /// True when the last run wrote nothing for the view.
        /// </summary>
        public bool Cleared { get; set; }
    }

    /// <summary>
    /// A project tag: a value a run writes.
    /// </summary>
    public class Tag
    {
        public object Value { get; set; }

        public object GetValue() => Value;
    }
}
