/*
 * Runs one shared scenario on the training object model twice: once on a local control and once
 * through an HTTP service, so both must behave alike. The scenario adds a workspace from an inline
 * XML archive and checks its streams, tools, databases, summaries, listings, images and markings.
 * It then processes an image, closes the workspace and opens it again. The service test then moves
 * a runtime export to a runtime control on the same service and checks adding, duplicate names and
 * removal.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BeldeVia;
using BeldeVia.Local;
using BeldeVia.Remote.Service.Http;
using BeldeVia.Training;
using BeldeVia.Training.Remote.Service.Http;
using Xunit;
using TrainingDirectory = BeldeVia.Training.Local.WorkspaceDirectory;
using RuntimeDirectory = BeldeVia.Runtime.Local.WorkspaceDirectory;

namespace RalteFen.Tests
{
    /// <summary>
    /// The training object model, on a local control and through the service.
    /// </summary>
    public class ObjectModelTests
    {
        /// <summary>
        /// One stream with two tools, Analyze (Red, RGB) and Classify (Green, Gray), and two
        /// samples. a.png has a trained Analyze view labeled good and a Classify view tagged round;
        /// b.png has an untrained Analyze view labeled bad. The counts and listings below follow
        /// from this.
        /// </summary>
        internal const string Archive =
            "<workspace><stream name=\"Default\">" +
            "<tool name=\"Analyze\" type=\"Red\" channel_format=\"RGB\"/><tool name=\"Classify\" type=\"Green\" channel_format=\"Gray\"/>" +
            "<sample name=\"a.png\" width=\"4\" height=\"2\"><image>AQID</image>" +
            "<view tool=\"Analyze\" index=\"0\" width=\"4\" height=\"2\" train=\"true\"><label class=\"good\"/></view>" +
            "<view tool=\"Classify\" index=\"0\" width=\"4\" height=\"2\"><label tag=\"round\"/></view></sample>" +
            "<sample name=\"b.png\" width=\"4\" height=\"2\"><image>BAU=</image>" +
            "<view tool=\"Analyze\" index=\"0\" width=\"4\" height=\"2\"><label class=\"bad\"/></view></sample>" +
            "</stream></workspace>";

        /// <summary>
        /// Each call returns a new stream positioned at its start, so every caller can read the
        /// archive from the beginning.
        /// </summary>
        internal static Stream ArchiveStream() => new MemoryStream(Encoding.UTF8.GetBytes(Archive));

        /// <summary>
        /// Adds, reads, processes, saves and closes a workspace as the GUI does.
        /// </summary>
        private static void UseWorkspace(IControl control)
        {
            var workspace = control.Workspaces.Add("parts", ArchiveStream());
            // A newly added workspace is open and ready, and already counts as modified.
            Assert.True(workspace.IsOpen && workspace.IsModified && workspace.IsReady);

            var stream = workspace.Streams.Single();
            Assert.Equal(new[] { "Analyze", "Classify" }, stream.Tools.Descendants.Select(t => t.Name));
            Assert.True(stream.IsReady);
            var red = stream.Tools.First().Database;
            Assert.IsAssignableFrom<IRedDatabase>(red);
            Assert.Same(stream, red.Stream);
            Assert.Equal("Gray", stream.Tools.Last().Parameters.ChannelFormat);

            var summary = red.Summary();
            // Analyze has two views, one from each sample, and only a.png's view is marked for
            // training.
            Assert.Equal("2", summary.SelectSingleNode("//counts/@views").Value);
            Assert.Equal("1", summary.SelectSingleNode("//counts/@trained").Value);
            // Only b.png's view carries the class bad, so its count is 1.
            Assert.Equal("1", summary.SelectSingleNode("database_summary/all/views/class[@id='bad']/@count").Value);
            Assert.Equal("round", stream.Tools.Last().Database.Summary().SelectSingleNode("//tags/tag/@name").Value);

            // The filter "b" leaves only b.png's view, which is keyed by sample name and view
            // index.
            var keys = red.List("b", "name", true);
            Assert.Equal("b.png[0]", keys.Single().ToString());
            // The stream database with an empty filter lists both samples; with false as the last
            // argument, b.png comes before a.png.
            Assert.Equal(new[] { "b.png", "a.png" }, stream.Database.List("", "name", false).Select(k => k.ToString()));
            Assert.Equal(new byte[] { 4, 5 }, red.GetViewImage(keys[0], "RGB", 0).Data);
            // The marking holds the sample's views, and the key's Index picks the one that was
            // listed.
            var view = Assert.IsAssignableFrom<IRedView>(red.GetMarking(keys[0]).Views[keys[0].Index]);
            Assert.False(view.Train);
            Assert.Equal(new[] { "bad" }, view.Labels);

            // Processing an 8 × 6 image gives markings for both tools, each sized to that input.
            var sample = stream.Process(new LibraryImage(new byte[] { 9 }, 8, 6));
            Assert.Equal(8, sample.Markings["Classify"].Views.Single().Size.Width);
            Assert.Equal(6, sample.Markings["Analyze"].ImageInfo.Height);

            // Close(false, false) throws on this modified workspace; Close(false, true) succeeds
            // and clears both IsOpen and IsModified.
            Assert.Throws<LogicException>(() => workspace.Close(false, false));
            workspace.Close(false, true);
            Assert.False(workspace.IsOpen || workspace.IsModified);
            // A closed workspace refuses access to its streams.
            Assert.Throws<LogicException>(() => workspace.Streams);
            workspace.Open(false);
            // After reopening, both samples are listed again, so the data survived the close.
            Assert.Equal(2, workspace.Streams.Single().Database.List("", "name", true).Count);
            Assert.Contains("start", control.LogMessages.DocumentElement.Attributes.Cast<System.Xml.XmlAttribute>().Select(a => a.Name));
            // The license rejects this update text with a LogicException.
            Assert.Throws<LogicException>(() => control.License.ApplyUpdate("<update/>"));
        }

        [Fact]
        public void TheObjectModelWorksOnALocalControl()
        {
            var access = new BeldeVia.Training.Local.LibraryAccess(new TrainingDirectory { Path = ServiceHelper.TemporaryDirectory() });
            using (var control = new BeldeVia.Training.Local.Control(access, GpuMode.OFF, new List<string>(), false))
            {
                UseWorkspace(control);
                // A copy made from Export(false) throws when asked for a.png's view image, which
                // the original could still return.
                var copy = control.Workspaces.Add("copy", control.Workspaces.Single().Export(false));
                Assert.Throws<LogicException>(() => copy.Streams.Single().Database.GetViewImage(new ViewKey("a.png", 0), "RGB", 0));
            }
        }

        [Fact]
        public void TheObjectModelWorksThroughTheService()
        {
            var address = ServiceHelper.FreeAddress();
            using (var runtime = new BeldeVia.Runtime.Remote.Service.LibraryAccess(new RuntimeDirectory { Path = ServiceHelper.TemporaryDirectory() }))
            using (var training = new HttpLibraryAccess(new TrainingDirectory { Path = ServiceHelper.TemporaryDirectory() }))
            using (var service = new Service(LibraryImage.Factory, address))
            using (var control = new BeldeVia.Training.Remote.Client.Http.HttpControl(LibraryImage.Factory))
            using (var runtimeControl = new BeldeVia.Runtime.Remote.Client.Http.HttpControl(LibraryImage.Factory))
            {
                // Both library accesses run on one service, so the training and runtime clients
                // connect to the same address.
                service.Start(runtime);
                service.Start(training);
                control.Connect(address, null);
                Assert.False(control.ServiceInfos.ServiceRunsInTheCloud);
                Assert.Equal(3, control.CLibraryVersion.Major);

                UseWorkspace(control);
                var workspace = control.Workspaces.Single();
                // Through the service, Export(true) is refused with this fixed message.
                var refused = Assert.Throws<NotSupportedException>(() => workspace.Export(true));
                Assert.Equal("Exporting workspaces is disabled for this RalteFen Suite Service!", refused.Message);

                runtimeControl.Connect(address);
                // The runtime export of the training workspace becomes a runtime workspace whose
                // unique name here equals its display name.
                runtimeControl.Workspaces.Add("parts", workspace.ExportRuntimeWorkspace());
                Assert.Equal("parts", runtimeControl.Workspaces.Single(w => w.DisplayName == "parts").UniqueName);
                // Adding a second workspace under the same name throws LogicException; removing a
                // name that is no longer there throws InvalidArgumentException.
                Assert.Throws<LogicException>(() => runtimeControl.Workspaces.Add("parts", workspace.ExportRuntimeWorkspace()));
                runtimeControl.Workspaces.Remove("parts");
                Assert.Empty(runtimeControl.Workspaces);
                Assert.Throws<InvalidArgumentException>(() => runtimeControl.Workspaces.Remove("parts"));
            }
        }
    }
}
