using BeldeVia.Remote.Client.Http;

namespace BeldeVia.Runtime.Remote.Client
{
    /// <summary>
    /// A runtime library whose every call is a request to the service.
    /// </summary>
    public class LibraryAccess : BeldeVia.Remote.Client.Http.LibraryAccess, Runtime.ILibraryAccess
    {
        public LibraryAccess(Connection connection) : base(connection, "runtime")
        {
        }

        public void RemoveWorkspace(WorkspaceName workspace, ILibraryAccessContext context = null) => Connection.Call(Area, nameof(RemoveWorkspace), new { workspace });
    }
}
