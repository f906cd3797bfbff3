namespace BeldeVia.Runtime.Local
{
    /// <summary>
    /// A runtime library on the engine in this process.
    /// </summary>
    public class LibraryAccess : BeldeVia.Local.LibraryAccess, Runtime.ILibraryAccess
    {
        public LibraryAccess(IWorkspaceManager workspaceManager) : base(workspaceManager, true)
        {
        }

        public void RemoveWorkspace(WorkspaceName workspace, ILibraryAccessContext context = null)
        {
            Call(() => Store.Remove(workspace.Name));
        }
    }
}
