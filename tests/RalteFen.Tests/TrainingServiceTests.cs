/*
 * Builds runtime and training library access objects in-process, without the executable, and hosts
 * them on one HTTP Service at a free loopback address. The tests cover both URL prefixes on one
 * service, the refusal of full exports while runtime exports still work, and how library errors
 * map to HTTP status codes and the X-Exception header. They also cover auto-save versus full save
 * on disk, and how GPU settings given to the training Control reach the library. Each test uses
 * its own temporary directory, and the using blocks dispose of the service and access objects when
 * the test ends. LibraryAccessExtensions.Workspaces reads the ListWorkspaces XML back as names, so
 * saved state can be checked through a second access object.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using BeldeVia;
using BeldeVia.Remote.Service.Http;
using BeldeVia.Training.Remote.Service.Http;
using Xunit;
using TrainingControl = BeldeVia.Training.Local.Control;
using TrainingDirectory = BeldeVia.Training.Local.WorkspaceDirectory;
using RuntimeAccess = BeldeVia.Runtime.Remote.Service.LibraryAccess;
using RuntimeDirectory = BeldeVia.Runtime.Local.WorkspaceDirectory;

namespace RalteFen.Tests
{
    /// <summary>
    /// Training mode, built as Program builds it once the licence check has passed.
    /// </summary>
    public class TrainingServiceTests
    {
        /// <summary>
        /// Wraps an XML string as the archive stream that Workspaces.Add takes.
        /// </summary>
        private static Stream Archive(string xml) => new MemoryStream(Encoding.UTF8.GetBytes(xml));

        [Fact]
        public void OneServiceServesRuntimeAndTrainingAndRefusesExport()
        {
            var address = ServiceHelper.FreeAddress();
            using (var runtime = new RuntimeAccess(new RuntimeDirectory { Path = ServiceHelper.TemporaryDirectory() }))
            using (var training = new HttpLibraryAccess(new TrainingDirectory { Path = ServiceHelper.TemporaryDirectory() }))
            using (var service = new Service(BeldeVia.Local.LibraryImage.Factory, address))
            {
                // Both accesses are started on one address; the "runtime/" and "training/"
                // prefixes in the URLs below pick which one answers.
                service.Start(runtime);
                service.Start(training);

                // A training workspace added over HTTP must not appear in the runtime list, which
                // stays "<workspaces />".
                Assert.Equal(HttpStatusCode.NoContent, ServiceHelper.Send(HttpMethod.Post, address + "training/AddWorkspace?workspace=parts", "<workspace><image/></workspace>").StatusCode);
                Assert.Contains("name=\"parts\"", ServiceHelper.Send(HttpMethod.Get, address + "training/ListWorkspaces").Text());
                Assert.Equal("<workspaces />", ServiceHelper.Send(HttpMethod.Get, address + "runtime/ListWorkspaces").Text());

                // A full export with images is refused with 403, and the body carries the refusal
                // message.
                var export = ServiceHelper.Send(HttpMethod.Get, address + "training/ExportWorkspaceToMemory?workspace=parts&withImages=true");
                Assert.Equal(HttpStatusCode.Forbidden, export.StatusCode);
                Assert.Equal("Exporting workspaces is disabled for this RalteFen Suite Service!", export.Text());

                // A runtime export is still allowed. Its bytes are loaded straight into the
                // runtime access, which shows that the archive is one that access accepts.
                var archive = ServiceHelper.Send(HttpMethod.Get, address + "training/ExportRuntimeWorkspaceToMemory?workspace=parts").Content.ReadAsByteArrayAsync().Result;
                runtime.AddWorkspace(new WorkspaceName("parts"), new MemoryStream(archive));
                Assert.Contains("name=\"parts\"", runtime.ListWorkspaces());
            }
        }

        [Fact]
        public void RequestsThatTheLibraryRefusesAreAnsweredWithTheirError()
        {
            var address = ServiceHelper.FreeAddress();
            using (var training = new HttpLibraryAccess(new TrainingDirectory { Path = ServiceHelper.TemporaryDirectory() }))
            using (var service = new Service(BeldeVia.Local.LibraryImage.Factory, address))
            {
                service.Start(training);
                // Dispose is a member of the access object but cannot be reached over HTTP, so it
                // answers 404 like an unknown call.
                Assert.Equal(HttpStatusCode.NotFound, ServiceHelper.Send(HttpMethod.Get, address + "training/Dispose").StatusCode);
                Assert.Equal(HttpStatusCode.NotFound, ServiceHelper.Send(HttpMethod.Get, address + "training/NoSuchCall").StatusCode);
                // Both a missing autoSave parameter and an unknown workspace give 400.
                Assert.Equal(HttpStatusCode.BadRequest, ServiceHelper.Send(HttpMethod.Post, address + "training/SaveWorkspace?workspace=parts").StatusCode);
                Assert.Equal(HttpStatusCode.BadRequest, ServiceHelper.Send(HttpMethod.Post, address + "training/SaveWorkspace?workspace=unknown&autoSave=false").StatusCode);
                // A runtime workspace archive is rejected by the training side with 400.
                Assert.Equal(HttpStatusCode.BadRequest, ServiceHelper.Send(HttpMethod.Post, address + "training/AddWorkspace?workspace=parts", "<workspace runtime=\"true\"/>").StatusCode);
                // The first add succeeds. Repeating it gives 409, with the exception's type name
                // in X-Exception.
                ServiceHelper.Send(HttpMethod.Post, address + "training/AddWorkspace?workspace=parts", "<workspace/>");
                var twice = ServiceHelper.Send(HttpMethod.Post, address + "training/AddWorkspace?workspace=parts", "<workspace/>");
                Assert.Equal(HttpStatusCode.Conflict, twice.StatusCode);
                Assert.Equal("BeldeVia.LogicException", twice.Headers.GetValues("X-Exception").Single());
            }
        }

        [Fact]
        public void AutoSaveKeepsWorkspacesModifiedUntilTheyAreSaved()
        {
            var directory = new TrainingDirectory { Path = ServiceHelper.TemporaryDirectory() };
            using (var access = new HttpLibraryAccess(directory))
            using (var control = new TrainingControl(access, GpuMode.SingleDevicePerTool, new List<string>(), false))
            {
                // A newly added workspace counts as modified, both overall and since the last
                // auto-save.
                var workspace = control.Workspaces.Add("parts", Archive("<workspace/>"));
                Assert.True(workspace.IsModified && workspace.IsModifiedSinceAutoSave);

                // Save(true) clears only the auto-save flag. A second access on the same directory
                // still lists no workspace, so nothing counts as saved to the directory yet.
                workspace.Save(true);
                Assert.False(workspace.IsModifiedSinceAutoSave);
                Assert.True(workspace.IsModified);
                Assert.Empty(new HttpLibraryAccess(directory).Workspaces());

                // Save(false) clears IsModified, and a fresh access reading the same directory now
                // finds "parts".
                workspace.Save(false);
                Assert.False(workspace.IsModified);
                Assert.Equal(new[] { "parts" }, new HttpLibraryAccess(directory).Workspaces());
            }
        }

        [Fact]
        public void GpuSettingsReachTheLibrary()
        {
            using (var access = new HttpLibraryAccess(new TrainingDirectory { Path = ServiceHelper.TemporaryDirectory() }))
            using (var control = new TrainingControl(access, GpuMode.ON, new List<string> { "CPU" }, true))
            {
                // With GpuMode.ON and the CPU device given to the Control, the device listing must
                // mark a device as selected.
                Assert.Contains("selected=\"true\"", access.ListComputeDevices());
                // Asking for "GPU0" with GpuMode.ON raises InvalidArgumentException here.
                Assert.Throws<InvalidArgumentException>(() => control.InitializeComputeDevices(GpuMode.ON, new List<string> { "GPU0" }));
                // Without the GPU optimization licence, setting optimized memory raises
                // LogicException.
                Assert.False(control.License.GPUOptimization);
                Assert.Throws<LogicException>(() => control.OptimizedGPUMemory(1024));
                // Reading the "max_process_count" global setting is refused with
                // InvalidArgumentException.
                Assert.Throws<InvalidArgumentException>(() => control.GlobalConfig("max_process_count"));
            }
        }
    }

    internal static class LibraryAccessExtensions
    {
        /// <summary>
        /// Returns the name attribute of every child of the root. The Cast assumes every child is
        /// an element, and ToList reads the names at call time.
        /// </summary>
        public static IEnumerable<string> Workspaces(this BeldeVia.ILibraryAccess access)
        {
            var document = new System.Xml.XmlDocument();
            document.LoadXml(access.ListWorkspaces());
            return document.DocumentElement.ChildNodes.Cast<System.Xml.XmlElement>().Select(w => w.GetAttribute("name")).ToList();
        }
    }
}
