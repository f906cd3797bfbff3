/*
 * Lets a user work on the training workspace of a deployed deep-learning sub-task in a WPF view:
 * open it on the training device, save it, export it to an archive file, or save it and reload the
 * resulting runtime workspace on the runtime device. Assigning Blocks selects the first block and
 * takes its parent sub-task, and every command acts on that sub-task, so Blocks must be set before
 * any command can run. The commands' can-execute checks combine the deployment status, the Busy
 * flag and the state of the training workspace. Save, Export and the replace action run as
 * thread-pool tasks and hold Busy while they work.
 */
using Cognex.Designer.DeepLearning;
using Cognex.Designer.DeepLearning.Controls.VisionPro.Properties;
using Cognex.Designer.DeepLearning.Internal.Devices;
using Cognex.Designer.UI.Utils;
using Cognex.Designer.VisionPro.Interfaces;
using Cognex.ServiceLocator;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using BeldeVia;
using Exception = System.Exception;

namespace Cognex.Designer.DeepLearning.Controls.VisionPro.ViewModels
{
    public class DeployedTweakingViewModel : INotifyPropertyChanged
    {
        private DeepLearningBlockBase _block;
        private IDeepLearningSubTask _task;
        private string _currentSubject;
        private Boolean busy;
        private List<DeepLearningBlockBase> blocks;
        /// <summary>
        /// An empty list leaves Block and SubTask null, and every command's can-execute check then
        /// returns false because each one requires SubTask.
        /// </summary>
        internal List<DeepLearningBlockBase> Blocks
        {
            get { return blocks; }
            set
            {
                blocks = value;
                // With blocks A and B, Block becomes A, CurrentSubject reads "A", and SubTask is
                // A's parent sub-task.
                _block = blocks.FirstOrDefault();
                _task = _block?.ParentSubTask;
                OnPropertyChanged("SubTask");
                OnPropertyChanged("Block");
                OnPropertyChanged("CurrentSubject");
                OnPropertyChanged("SubjectsNames");
            }
        }

        public ICommand OpenWorkspaceCommand { get; set; }
        public ICommand SaveAndReplaceRuntimeWorkspaceCommand { get; set; }
        public ICommand ExportWorkspaceCommand { get; set; }
        public ICommand SaveWorkspaceCommand { get; set; }
        public DeployedTweakingViewModel()
        {
            // Open is offered only while the sub-task has no training workspace object yet.
            OpenWorkspaceCommand = new RelayCommand(
                (o) => Open(),
                (param) => IsDeployed && SubTask != null && this.SubTask.TrainingWorkspace == null
            );
            // Shared by three commands: true only when a sub-task, its training device and its
            // training workspace exist and no background operation is running.
            Func<Boolean> WorkspaceIsOpened = () => SubTask != null && !Busy && SubTask.TrainingDevice != null && SubTask.TrainingWorkspace != null;

            SaveWorkspaceCommand = new RelayCommand(
              (o) => Save(),
              (param) => IsDeployed && WorkspaceIsOpened()
            );
            // Replacing the runtime workspace also needs the training workspace to report IsReady.
            SaveAndReplaceRuntimeWorkspaceCommand = new RelayCommand(
                 (o) => SaveAndReplaceRuntimeWorkspace(),
                 (param) => IsDeployed && !Busy && WorkspaceIsOpened() && SubTask.TrainingWorkspace.IsReady
            );
            ExportWorkspaceCommand = new RelayCommand(
               (o) => Export(),
               (param) => IsDeployed && WorkspaceIsOpened() && !Busy
            );
            OnPropertyChanged("OpenWorkspaceCommand");
            OnPropertyChanged("SaveAndReplaceRuntimeWorkspaceCommand");
            OnPropertyChanged("ExportWorkspaceCommand");
            OnPropertyChanged("SaveWorkspaceCommand");
        }

        public IDeepLearningSubTask SubTask { get { return this._task; } }

        public Boolean IsDeployed
        {
            get
            {
                // The deployment service is looked up on every read, so each can-execute check
                // sees the current status.
                return Locator.Current.GetInstanceOrDefault<IDeploymentStatus>(null).IsDeployed;

            }
        }
        public List<String> SubjectsNames
        {
            get
            {
                // The list is rebuilt on each read, with the database entry first; blocks A and B
                // give [Database, A, B].
                var s = Blocks.Select(x => x.Name).ToList();
                s.Insert(0, Resources.Database);
                return s;
            }
        }
        public DeepLearningBlockBase Block { get { return _block; } }
        /// <summary>
        /// Runs on the calling thread. A workspace object that exists but is closed is opened in
        /// place, and the early return skips the subject reset. Otherwise the archive at
        /// TrainingWorkspaceArchivePath is added to the training device under WorkspaceName. After
        /// the add or an error, the subject returns to the database and SubTask is raised again so
        /// bindings re-read TrainingWorkspace.
        /// </summary>
        public void Open()
        {
            try
            {
                if (this.SubTask.TrainingWorkspace != null && !((BeldeVia.IWorkspace)this.SubTask.TrainingWorkspace).IsOpen)
                {
                    this.SubTask.TrainingWorkspace.Open(false);
                    return;
                }
                if (File.Exists(SubTask.TrainingWorkspaceArchivePath))
                {
                    // The stream is closed as soon as Add returns.
                    using (var stream = new FileStream(SubTask.TrainingWorkspaceArchivePath, FileMode.Open))
                    {
                        ((ComputeDevice<BeldeVia.Training.IControl>)this.SubTask.TrainingDevice).Control.Workspaces.Add(this.SubTask.WorkspaceName, stream);
                    }
                }
                else
                {
                    throw new InvalidOperationException(Resources.ErrorMissingArchive);
                }
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(ex.Message, Resources.Error);
            }

            CurrentSubject = Resources.Database;
            OnPropertyChanged("SubTask");
        }
        public void Save()
        {
            // Busy stays true for the whole save, which disables the save, export and replace
            // commands through their !Busy checks.
            Task.Factory.StartNew(() =>
            {
                Busy = true;
                try
                {
                    this.SubTask.SaveWorkspace();
                }
                catch (Exception ex)
                {
                    MessageBoxHelper.ShowError(ex.Message, Resources.Error);
                }
                finally
                {
                    Busy = false;
                }

            });
        }
        /// <summary>
        /// The order is fixed: save the training workspace, rebuild the runtime workspace file,
        /// then drop and re-add it on the runtime device.
        /// </summary>
        private void SaveAndReplaceRuntimeWorkspace()
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    if (SubTask.TrainingWorkspace != null)
                    {
                        // Answering anything but Yes changes nothing, and finally still clears
                        // Busy.
                        if (MessageBoxHelper.ShowQuestion(Resources.SaveWorkspaceAndUpdateRuntimeWorkspace, Resources.DeployRuntime) == MessageBoxResult.Yes)
                        {
                            Busy = true;
                            SubTask.TrainingWorkspace.Save(false);
                            SubTask.UpdateRuntimeWorkspace();

                            var runtimeDevice = (ComputeDevice<BeldeVia.Runtime.IControl>)this.SubTask.RuntimeDevice;
                            // Removal happens only when the name is already listed, so a device
                            // without that workspace goes straight to Add.
                            if (((INameList<BeldeVia.Runtime.IWorkspace>)runtimeDevice.Control.Workspaces).Names.Contains(this.SubTask.WorkspaceName))
                            {
                                runtimeDevice.Control.Workspaces.Remove(this.SubTask.WorkspaceName);
                            }
                            using (var stream = new FileStream(SubTask.RuntimeWorkspacePath, FileMode.Open))
                            {
                                runtimeDevice.Control.Workspaces.Add(this.SubTask.WorkspaceName, stream);
                            }
                            // Busy is cleared before the success message so the commands re-enable
                            // while it shows. The finally block clears it again on the error path.
                            Busy = false;
                            MessageBoxHelper.ShowInformation(Resources.WorksapceSavedAndUpdated, Resources.Success);
                            CurrentSubject = Resources.Database;
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBoxHelper.ShowError(ex.Message, Resources.Error);
                }
                finally
                {
                    Busy = false;
                }
            });
        }
        public void Export()
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    if (SubTask.TrainingWorkspace != null)
                    {
                        // A file dialog is made and shown on the UI thread, and this task runs on the thread pool.
                        var saveDialog = Application.Current.Dispatcher.Invoke(() => new SaveFileDialog()
                        {
                            Title = Resources.LocateTrainingWorkspace,
                            Filter = Resources.RalteFenWorkspaceArchive + "|*.vwsa"
                        });
                        // ShowDialog returns a nullable bool, so both false and null count as a
                        // cancel and nothing is written.
                        if (Application.Current.Dispatcher.Invoke(() => saveDialog.ShowDialog()) == true)
                        {
                            Busy = true;
                            // FileMode.Create overwrites an existing file of the chosen name. Both
                            // the file stream and the exported archive stream are disposed after
                            // the copy.
                            using (FileStream stream = new FileStream(saveDialog.FileName, FileMode.Create))
                            using (var archive = SubTask.TrainingWorkspace.Export(true))
                            {
                                archive.CopyTo(stream);
                            }
                        }

                    }
                }
                catch (Exception ex)
                {
                    MessageBoxHelper.ShowError(ex.Message, Resources.Error);
                }
                finally
                {
                    Busy = false;
                }
            });
        }
        public String CurrentSubject
        {
            // The value comes from _block, not _currentSubject, so a name that matches no block
            // leaves _block null and reads back as the database entry.
            get { return _block != null ? _block.Name : Resources.Database; }
            set
            {
                // Skip assigning the subject already selected, so the property changes are not raised again.
                if (CurrentSubject == value) return;
                _currentSubject = value;
                // Find returns the first block with a matching name, so with duplicate names the
                // later blocks cannot be selected.
                if (value == Resources.Database)
                {
                    _block = null;
                }
                else
                {
                    _block = Blocks.Find((x) => x.Name == _currentSubject);
                }
                OnPropertyChanged("Block");
                OnPropertyChanged("CurrentSubject");
            }
        }
        /// <summary>
        /// This setter is called from thread-pool tasks, so PropertyChanged for Busy can be raised
        /// off the UI thread.
        /// </summary>
        public Boolean Busy
        {
            get { return busy; }
            set
            {
                busy = value;
                OnPropertyChanged("Busy");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        internal void OnPropertyChanged(String prop)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }


    }
}
