/*
 * Runs the built service as a child process through ServiceHelper and checks its console output
 * and HTTP answers. The short tests use Run for options that end the program at once: help,
 * version, unknown options, rejected option combinations, and optimized GPU memory without a
 * licence. The long test starts a runtime service and adds and removes workspaces over HTTP. It
 * then stops the service with SIGINT and restarts it on the same directory and address, to check
 * that only the remaining workspace was kept on disk.
 */
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using Xunit;

namespace RalteFen.Tests
{
    /// <summary>
    /// The service's jobs, run as the README starts it.
    /// </summary>
    public class ServiceProgramTests
    {
        [Fact]
        public void HelpListsTheOptions()
        {
            var output = ServiceHelper.Run("--help");
            Assert.Contains("--runtime-only", output);
            Assert.Contains("--version", output);
        }

        [Fact]
        public void VersionShowsServiceAndLibrary()
        {
            Assert.Contains("RalteFen Suite v3.4.0.0, library v3.4.0.0", ServiceHelper.Run("--version"));
        }

        [Fact]
        public void AnUnknownOptionIsShownWithTheHelp()
        {
            var output = ServiceHelper.Run("--bogus");
            Assert.Contains("Unknown option '--bogus'.", output);
            Assert.Contains("--http-address", output);
        }

        [Theory]
        [InlineData("--runtime-only --training-workspace-path=/tmp/x")]
        [InlineData("--gpu-mode=OFF --gpu-devices=CPU")]
        [InlineData("--gpu-mode=OFF --optimized-gpu-memory=1")]
        public void RejectedCombinationsEndTheService(string arguments)
        {
            // Splitting on spaces turns each InlineData string into separate arguments; for
            // example, "--gpu-mode=OFF --gpu-devices=CPU" becomes two.
            Assert.Contains("Invalid combination of command line options.", ServiceHelper.Run(arguments.Split(' ')));
        }

        [Fact]
        public void OptimizedGpuMemoryNeedsTheLicence()
        {
            // A fresh directory and a free port keep this run apart from other tests. The absence
            // of "Hit Ctrl-C" shows the service ended before it began serving.
            var output = ServiceHelper.Run("--runtime-workspace-path=" + ServiceHelper.TemporaryDirectory(), "--http-address=" + ServiceHelper.FreeAddress(), "--optimized-gpu-memory=512");
            Assert.Contains("Missing license to enable optimized memory feature!", output);
            Assert.DoesNotContain("Hit Ctrl-C", output);
        }

        [Fact]
        public void RuntimeWorkspacesAreServedUntilCtrlCAndKept()
        {
            var directory = ServiceHelper.TemporaryDirectory();
            var address = ServiceHelper.FreeAddress();
            var output = new StringBuilder();
            // Unlike the restart below, this run passes --devel-logging, and the later check for
            // "[0] debug infos Full" reads this run's output.
            var service = ServiceHelper.Start(output, "--runtime-workspace-path=" + directory, "--http-address=" + address, "--devel-logging");
            // "Hit Ctrl-C" is used as the readiness signal; requests are sent only after it
            // appears.
            ServiceHelper.WaitFor(output, "Hit Ctrl-C");
            Assert.Contains("RalteFen Suite Runtime Service", ServiceHelper.Read(output));
            Assert.Contains("Setting runtime workspace path to '" + directory + "'", ServiceHelper.Read(output));
            Assert.Contains("    CPU", ServiceHelper.Read(output));

            Assert.Equal(HttpStatusCode.NoContent, ServiceHelper.Send(HttpMethod.Post, address + "runtime/AddWorkspace?workspace=one", "<workspace runtime=\"true\"/>").StatusCode);
            Assert.Equal(HttpStatusCode.NoContent, ServiceHelper.Send(HttpMethod.Post, address + "runtime/AddWorkspace?workspace=two", "<workspace runtime=\"true\"/>").StatusCode);
            // Mono's listener answers it 411 itself before the call is made: the service must outlive it.
            Assert.StartsWith("HTTP/1.1 ", ServiceHelper.PostWithoutBody(address + "runtime/RemoveWorkspace?workspace=one"));
            // Removal may complete after the reply, so the list is polled up to 50 times at 100 ms
            // intervals, about 5 s. The restart check below is what fails if "one" never
            // disappears.
            for (int i = 0; i < 50 && ServiceHelper.Send(HttpMethod.Get, address + "runtime/ListWorkspaces").Text().Contains("name=\"one\""); i++)
            {
                Thread.Sleep(100);
            }
            // This start has no training workspace path, so training routes answer 404.
            var training = ServiceHelper.Send(HttpMethod.Get, address + "training/ListWorkspaces");
            Assert.Equal(HttpStatusCode.NotFound, training.StatusCode);

            ServiceHelper.Interrupt(service);
            Assert.Contains("Shutting down service.", ServiceHelper.Read(output));
            Assert.Contains("[0] debug infos Full", ServiceHelper.Read(output));

            var restarted = new StringBuilder();
            // Same directory and address, without --devel-logging: "two" must be reloaded from
            // disk, and "one" must stay removed.
            service = ServiceHelper.Start(restarted, "--runtime-workspace-path=" + directory, "--http-address=" + address);
            ServiceHelper.WaitFor(restarted, "Hit Ctrl-C");
            var list = ServiceHelper.Send(HttpMethod.Get, address + "runtime/ListWorkspaces").Text();
            // The service is interrupted before the assertions, so a failing assertion does not
            // leave the process running.
            ServiceHelper.Interrupt(service);
            Assert.Contains("name=\"two\"", list);
            Assert.DoesNotContain("name=\"one\"", list);
        }
    }
}
