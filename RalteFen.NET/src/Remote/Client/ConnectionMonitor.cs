using System;
using System.Threading;

namespace BeldeVia.Remote.Client
{
    /// <summary>
    /// Watches the connection to a service: every request, and a ping every <see cref="Interval"/>,
    /// tells whether the service still answers and whether it is still the one connected to.
    /// Events are raised through the synchronization context given at connect, when there is one.
    /// </summary>
    public class ConnectionMonitor : IDisposable
    {
        private readonly object sync = new object();
        private readonly Action ping;
        private SynchronizationContext context;
        private readonly ManualResetEvent disposed = new ManualResetEvent(false);
        private string serviceId;
        private bool timedOut;
        private bool changed;

        internal ConnectionMonitor(Action ping)
        {
            this.ping = ping;
        }

        /// <summary>
        /// The service stopped answering.
        /// </summary>
        public event EventHandler ServerTimedOut;

        /// <summary>
        /// The service answers again after it had timed out.
        /// </summary>
        public event EventHandler ServerConnectionRecovered;

        /// <summary>
        /// Another service than the one connected to answers at the address.
        /// </summary>
        public event EventHandler ServerHasChanged;

        /// <summary>
        /// Time between pings (5 seconds unless set).
        /// </summary>
        public TimeSpan Interval { get; set; } = TimeSpan.FromSeconds(5);

        internal void Start(string id, SynchronizationContext synchronizationContext)
        {
            serviceId = id;
            context = synchronizationContext;
            // Pings on a thread of its own, so that waiting for the service never holds a pool thread.
            new Thread(() =>
            {
                while (!disposed.WaitOne(Interval))
                {
                    Ping();
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// A request was answered by the service of this id.
        /// </summary>
        internal void Answered(string id)
        {
            EventHandler handler = null;
            lock (sync)
            {
                if (serviceId != null && id != serviceId && !changed)
                {
                    changed = true;
                    handler = ServerHasChanged;
                }
                else if (timedOut)
                {
                    handler = ServerConnectionRecovered;
                }
                timedOut = false;
            }
            Raise(handler);
        }

        /// <summary>
        /// A request got no answer.
        /// </summary>
        internal void NotAnswered()
        {
            EventHandler handler = null;
            lock (sync)
            {
                if (!timedOut)
                {
                    timedOut = true;
                    handler = ServerTimedOut;
                }
            }
            Raise(handler);
        }

        public void Dispose()
        {
            disposed.Set();
        }

        private void Ping()
        {
            try
            {
                ping();
            }
            catch (System.Exception)
            {
                // Reported through NotAnswered or Answered already.
            }
        }

        private void Raise(EventHandler handler)
        {
            if (handler == null)
            {
                return;
            }
            if (context == null)
            {
                handler(this, EventArgs.Empty);
            }
            else
            {
                context.Post(_ => handler(this, EventArgs.Empty), null);
            }
        }
    }
}
