/*
 * Runs the HTTP control's connection monitor against a real local service. After a connect,
 * stopping the service must raise ServerTimedOut. Starting a new service on the same address and
 * directory must then raise ServerHasChanged. A second test checks that connecting to an address
 * where nothing listens throws a SocketException.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using BeldeVia.Local;
using BeldeVia.Remote.Service.Http;
using BeldeVia.Training.Remote.Client.Http;
using BeldeVia.Training.Remote.Service.Http;
using Xunit;
using TrainingDirectory = BeldeVia.Training.Local.WorkspaceDirectory;

namespace RalteFen.Tests
{
    public class ConnectionMonitorTests
    {
        [Fact]
        public void AStoppedServiceTimesOutAndARestartedOneHasChanged()
        {
            var address = ServiceHelper.FreeAddress();
            var directory = new TrainingDirectory { Path = ServiceHelper.TemporaryDirectory() };
            var timedOut = new ManualResetEvent(false);
            var changed = new ManualResetEvent(false);
            using (var control = new HttpControl(LibraryImage.Factory))
            {
                // A 200 ms poll interval lets both events arrive well within the 10-second waits
                // below.
                control.ConnectionMonitor.Interval = TimeSpan.FromMilliseconds(200);
                control.ConnectionMonitor.ServerTimedOut += (o, a) => timedOut.Set();
                control.ConnectionMonitor.ServerHasChanged += (o, a) => changed.Set();
                using (var access = new HttpLibraryAccess(directory))
                using (var service = new Service(LibraryImage.Factory, address))
                {
                    service.Start(access);
                    control.Connect(address, null);
                    // A new directory holds no workspaces, and the call also shows that the
                    // connection is working.
                    Assert.Empty(control.Workspaces);
                }

                // Leaving the using block disposed the service, so the monitor's polls now fail
                // until it reports the time-out.
                Assert.True(timedOut.WaitOne(10000), "no time-out");
                // A zero wait only checks that the time-out alone did not raise the change event.
                Assert.False(changed.WaitOne(0));
                using (var access = new HttpLibraryAccess(directory))
                using (var service = new Service(LibraryImage.Factory, address))
                {
                    service.Start(access);
                    // The monitor reports the new service instance at the same address as a
                    // change.
                    Assert.True(changed.WaitOne(10000), "no change");
                }
            }
        }

        [Fact]
        public void ConnectingWhereNoServiceRunsFails()
        {
            using (var control = new HttpControl(LibraryImage.Factory))
            {
                // FreeAddress gives an address with no listener, so Connect fails at the socket
                // level.
                Assert.Throws<SocketException>(() => control.Connect(ServiceHelper.FreeAddress(), null));
            }
        }
    }
}
