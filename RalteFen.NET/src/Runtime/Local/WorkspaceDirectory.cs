using System;

namespace BeldeVia.Runtime.Local
{
    /// <summary>
    /// The directory of the runtime workspaces.
    /// </summary>
    public class WorkspaceDirectory : IWorkspaceManager
    {
        public string Path { get; set; } = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RalteFen", "Runtime Workspaces");
    }
}
