/*
 * Builds a training control that works through the service over HTTP. One Connection is created
 * and shared: the remote LibraryAccess, handed to the base class, uses it, and so do the
 * properties for service infos and the monitor. Connect passes an address and synchronization
 * context to that same connection.
 */
using System.Threading;
using BeldeVia.Remote.Client;
using BeldeVia.Remote.Client.Http;

namespace BeldeVia.Training.Remote.Client.Http
{
    /// <summary>
    /// A training control that works through the service over HTTP.
    /// </summary>
    public class HttpControl : BeldeVia.Control, IControl, IRemoteControl
    {
        private readonly Connection connection;

        public HttpControl(IImageFactory imageFactory) : this(new Connection(), imageFactory)
        {
        }

        /// <summary>
        /// The private constructor lets the public one create the connection once, keep it in a
        /// field and pass it to the base as well.
        /// </summary>
        private HttpControl(Connection connection, IImageFactory imageFactory) : base(new LibraryAccess(connection))
        {
            this.connection = connection;
            // The cast recovers the remote access the base holds, because WorkspaceList takes the
            // training interface.
            Workspaces = new WorkspaceList((LibraryAccess)Access, imageFactory);
        }

        public WorkspaceList Workspaces { get; }

        public ServiceInfos ServiceInfos => connection.ServiceInfos;

        public ConnectionMonitor ConnectionMonitor => connection.Monitor;

        public void Connect(string address, SynchronizationContext context)
        {
            connection.Connect(address, context);
        }

        public override void Dispose()
        {
            Access.Dispose();
        }
    }
}
