/*
 * A runtime control whose library calls all go over one Connection to the "runtime" area. Connect
 * must come before any call, because an unconnected connection throws.
 */
using BeldeVia.Remote.Client.Http;

namespace BeldeVia.Runtime.Remote.Client.Http
{
    /// <summary>
    /// A runtime control that works through the service over HTTP.
    /// </summary>
    public class HttpControl : BeldeVia.Control, IControl
    {
        private readonly Connection connection;

        public HttpControl(IImageFactory imageFactory) : this(new Connection())
        {
        }

        private HttpControl(Connection connection) : base(new LibraryAccess(connection))
        {
            this.connection = connection;
            Workspaces = new WorkspaceList((LibraryAccess)Access);
        }

        public WorkspaceList Workspaces { get; }

        public void Connect(string address)
        {
            // With no synchronization context, monitor events are raised directly on the thread
            // that notices them.
            connection.Connect(address, null);
        }

        public override void Dispose()
        {
            // Disposing Access also disposes the connection.
            Access.Dispose();
        }
    }
}
