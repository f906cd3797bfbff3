namespace BeldeVia.Runtime
{
    /// <summary>
    /// The calls of a runtime library.
    /// </summary>
    public interface ILibraryAccess : BeldeVia.ILibraryAccess
    {
        void RemoveWorkspace(WorkspaceName workspace, ILibraryAccessContext context = null);
    }
}
