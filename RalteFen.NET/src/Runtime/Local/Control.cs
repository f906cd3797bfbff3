using System.Collections.Generic;

namespace BeldeVia.Runtime.Local
{
    /// <summary>
    /// A runtime control of the engine in this process.
    /// </summary>
    public class Control : BeldeVia.Local.Control, IControl
    {
        public Control(LibraryAccess access, GpuMode gpuMode, List<string> gpuDevices, bool debugLogging) : base(access, gpuMode, gpuDevices, debugLogging)
        {
            Workspaces = new WorkspaceList(access);
        }

        public WorkspaceList Workspaces { get; }
    }
}
