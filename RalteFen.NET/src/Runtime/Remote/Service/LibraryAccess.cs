namespace BeldeVia.Runtime.Remote.Service
{
    /// <summary>
    /// The runtime library a service serves.
    /// </summary>
    public class LibraryAccess : Runtime.Local.LibraryAccess
    {
        public LibraryAccess(IWorkspaceManager workspaceManager) : base(workspaceManager)
        {
        }
    }
}
