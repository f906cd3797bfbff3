using System.Collections.Generic;
using BeldeVia.Local;

namespace BeldeVia.Training.Local
{
    /// <summary>
    /// A training control of the engine in this process.
    /// </summary>
    public class Control : BeldeVia.Local.Control, IControl
    {
        public Control(LibraryAccess access, GpuMode gpuMode, List<string> gpuDevices, bool debugLogging) : base(access, gpuMode, gpuDevices, debugLogging)
        {
            Workspaces = new WorkspaceList(access, LibraryImage.Factory);
        }

        public WorkspaceList Workspaces { get; }
    }
}
