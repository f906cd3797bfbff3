using System.Threading;

namespace BeldeVia.Remote.Client
{
    /// <summary>
    /// A control that works through a service.
    /// </summary>
    public interface IRemoteControl
    {
        /// <summary>
        /// Connects to the service at the address; events of the monitor go through the context.
        /// </summary>
        void Connect(string address, SynchronizationContext context);

        ServiceInfos ServiceInfos { get; }

        ConnectionMonitor ConnectionMonitor { get; }
    }

    /// <summary>
    /// What the service tells of itself.
    /// </summary>
    public class ServiceInfos
    {
        public bool ServiceRunsInTheCloud { get; internal set; }
    }
}
