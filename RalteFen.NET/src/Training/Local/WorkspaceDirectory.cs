using System;

namespace BeldeVia.Training.Local
{
    /// <summary>
    /// The directory of the training workspaces.
    /// </summary>
    public class WorkspaceDirectory : IWorkspaceManager
    {
        public string Path { get; set; } = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RalteFen", "Workspaces");
    }
}
