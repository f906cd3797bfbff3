using System.IO;

namespace BeldeVia.Training.Local
{
    /// <summary>
    /// A training library on the engine in this process.
    /// </summary>
    public class LibraryAccess : BeldeVia.Local.LibraryAccess, Training.ILibraryAccess
    {
        /// <summary>
        /// Create library access using a specific directory as workspace repository
        /// </summary>
        public LibraryAccess(IWorkspaceManager workspaceManager) : base(workspaceManager, false)
        {
        }

        public void SaveWorkspace(WorkspaceName workspace, bool autoSave, ILibraryAccessContext context = null)
        {
            Call(() => Store.Save(workspace.Name, autoSave));
        }

        public Stream ExportWorkspaceToMemory(WorkspaceName workspace, bool withImages, ILibraryAccessContext context = null)
        {
            return Call(() => Store.Export(workspace.Name, withImages));
        }

        public Stream ExportRuntimeWorkspaceToMemory(WorkspaceName workspace, ILibraryAccessContext context = null)
        {
            return Call(() => Store.ExportRuntime(workspace.Name));
        }
    }
}
