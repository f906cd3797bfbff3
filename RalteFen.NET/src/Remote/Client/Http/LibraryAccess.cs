/*
 * Maps each call every library has onto a request to the connection under this area. The call name
 * comes from nameof, so the service can find the interface method of the same name. Arguments
 * travel as an anonymous object: each property name becomes a query parameter, and a Stream
 * property such as archive becomes the body.
 */
using System.IO;

namespace BeldeVia.Remote.Client.Http
{
    /// <summary>
    /// The calls every library has, sent to one area of the service.
    /// </summary>
    public abstract class LibraryAccess : ILibraryAccess
    {
        protected LibraryAccess(Connection connection, string area)
        {
            Connection = connection;
            Area = area;
        }

        protected Connection Connection { get; }

        protected string Area { get; }

        public string LibraryVersion(ILibraryAccessContext context = null) => Connection.Text(Area, nameof(LibraryVersion));

        public string ListComputeDevices(ILibraryAccessContext context = null) => Connection.Text(Area, nameof(ListComputeDevices));

        public string License(ILibraryAccessContext context = null) => Connection.Text(Area, nameof(License));

        /// <summary>
        /// The content Call returns is dropped; a refused call still throws from the connection.
        /// </summary>
        public void ApplyLicenseUpdate(string update, ILibraryAccessContext context = null) => Connection.Call(Area, nameof(ApplyLicenseUpdate), new { update });

        public string LogMessages(ILibraryAccessContext context = null) => Connection.Text(Area, nameof(LogMessages));

        public string ListWorkspaces(ILibraryAccessContext context = null) => Connection.Text(Area, nameof(ListWorkspaces));

        public void AddWorkspace(WorkspaceName workspace, Stream archive, ILibraryAccessContext context = null) => Connection.Call(Area, nameof(AddWorkspace), new { workspace, archive });

        /// <summary>
        /// Data reads the whole answer into memory, so the returned stream does not depend on the
        /// HTTP response.
        /// </summary>
        public Stream ExportRuntimeWorkspaceToMemory(WorkspaceName workspace, ILibraryAccessContext context = null) => Connection.Data(Area, nameof(ExportRuntimeWorkspaceToMemory), new { workspace });

        public void Dispose()
        {
            // This disposes the connection, and with it its monitor.
            Connection.Dispose();
        }
    }
}
