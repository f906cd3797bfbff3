/*
 * Tests GUI-side code that runs without a window. It covers the GUI's lenient option parsing, the
 * named pipe through which texts sent by other instances reach this one, the factories registered
 * with the service locator, and how a database explorer's selection reaches the viewer of the same
 * database. It also checks the overview's percentage format. The pipe name is machine-wide, so the
 * pipe test closes the server and waits before checking that nothing still accepts connections.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using BeldeVia;
using BeldeVia.Common.CommandLine;
using BeldeVia.Training.GUI;
using BeldeVia.Training.UI.ViewModels;
using BeldeVia.UI;
using Xunit;

namespace RalteFen.Tests
{
    /// <summary>
    /// What of the training GUI and its UI library runs without WPF.
    /// </summary>
    public class GuiTests
    {
        [Fact]
        public void GuiOptionsLeaveFilesToTheProgram()
        {
            // The parse is lenient, so the file name stays with the program.
            var options = CommandLineParser.Parse(new[] { "a.vwsa", "--set-locale=zh", "--enable-preview-mode=false", "--optimized-gpu-memory", "1", "--optimized-gpu-memory-max-bin-size=4096" }, new RalteFenGuiCommandLineOptions(), false);
            Assert.Equal("zh", options.SetLocale.Value);
            // EnablePreviewMode is a nullable bool: false when given as false and null when
            // absent, so an explicit choice can be told apart from no choice.
            Assert.False(options.EnablePreviewMode.Value.Value);
            Assert.Null(new RalteFenGuiCommandLineOptions().EnablePreviewMode.Value);
            // For the same option the GUI options report Set; 1 × 1024 × 1024 = 1048576 bytes.
            Assert.Equal(OptimizedGpuMemoryOverride.Set, options.OptimizedGpuMemoryOverride.Value);
            Assert.Equal(1024UL * 1024, options.OptimizedGpuMemoryBytes);
            // The max-bin-size value is taken as given, 4096 bytes, with no mebibyte scaling.
            Assert.True(options.OptimizedGpuMemoryMaxBinSizeOverride);
            Assert.Equal(4096UL, options.OptimizedGpuMemoryMaxBinSizeBytes.Value);
            // The arguments do not set a GPU mode, so it falls back to SingleDevicePerTool.
            Assert.Equal(GpuMode.SingleDevicePerTool, options.GpuMode.Value);
        }

        [Fact]
        public void ThePipeHandsOverEachTextASecondInstanceSends()
        {
            var received = new System.Collections.Concurrent.BlockingCollection<string>();
            // The server hands each text it reads to Add, so the test can take the texts with a
            // timeout.
            var server = new PipeServer(received.Add);
            server.Listen();
            try
            {
                // A connection a file, as the App sends; here each is left open until all are sent.
                var clients = new[] { "a.vwsa", "b.vwsa", "c.vwsa" }.Select(file =>
                {
                    var client = new NamedPipeClientStream(".", PipeServer.PipeName, PipeDirection.Out);
                    // Connect waits up to two seconds for the server to accept.
                    client.Connect(2000);
                    var writer = new StreamWriter(client);
                    writer.Write(file);
                    writer.Flush();
                    return client;
                }).ToList();
                // The clients are disposed only after all three have connected, so the server must
                // accept several connections at once.
                clients.ForEach(client => client.Dispose());
                // Each take waits up to five seconds; a text that never arrives becomes null and
                // fails the comparison.
                var files = Enumerable.Range(0, 3).Select(i => received.TryTake(out var file, 5000) ? file : null);
                // Sorted, because the connections may be served in any order.
                Assert.Equal(new[] { "a.vwsa", "b.vwsa", "c.vwsa" }, files.OrderBy(file => file));
            }
            finally
            {
                // Inside finally, so the machine-wide pipe is closed even when an assertion fails.
                server.ClosePipe();
            }
            // The woken threads end on their own: time for them to run while other tests load the machine.
            Thread.Sleep(2000);
            // After ClosePipe nothing listens under the name, so a short connect attempt times
            // out.
            Assert.Throws<TimeoutException>(() => new NamedPipeClientStream(".", PipeServer.PipeName, PipeDirection.Out).Connect(300));
        }

        [Fact]
        public void TheServiceLocatorMakesWhatTheGuiRegistered()
        {
            RalteFenSuiteServiceLocator.Initialize();
            Assert.True(ServiceLocator.IsInitialized);
            // No database, no view model: a closed workspace leaves the panels empty.
            Assert.Null(ServiceLocator.Instance.GetNewInstance<IViewerViewModelFactory>().Create(null));
            // Passing null stands for a closed workspace, and these factories return no view model
            // for it.
            Assert.Null(ServiceLocator.Instance.GetNewInstance<IDatabaseExplorerViewModelFactory>().Create(null, null));
            Assert.Null(ServiceLocator.Instance.GetNewInstance<IDatabaseOverviewViewModelFactory>().Create(null));
            // Unlike the others, the tool parameters factory still builds a view model from null.
            Assert.IsType<ToolParametersViewModel>(ServiceLocator.Instance.GetNewInstance<IToolParametersViewModelFactory>().Create(null));
            ServiceLocator.Instance.Unregister<IToolParametersViewModelFactory>();
            // Asking for an unregistered type throws LogicException rather than returning null.
            Assert.Throws<LogicException>(() => ServiceLocator.Instance.GetNewInstance<IToolParametersViewModelFactory>());
            // Initializing again restores the registration removed above, because the locator is
            // shared by the whole test run.
            RalteFenSuiteServiceLocator.Initialize();
        }

        [Fact]
        public void TheExplorersSelectionReachesTheViewerOfItsDatabase()
        {
            var access = new BeldeVia.Training.Local.LibraryAccess(new BeldeVia.Training.Local.WorkspaceDirectory { Path = ServiceHelper.TemporaryDirectory() });
            using (var control = new BeldeVia.Training.Local.Control(access, GpuMode.OFF, new System.Collections.Generic.List<string>(), false))
            {
                // The archive's single stream gives two tools, Analyze first and Classify last,
                // and each has its own database.
                var tools = control.Workspaces.Add("parts", ObjectModelTests.ArchiveStream()).Streams[0].Tools;
                var red = tools.First().Database;
                var explorer = new DatabaseExplorerViewModel(red, tools.First().RecentFilters);
                var viewer = new ViewerViewModel(red);
                var otherViewer = new ViewerViewModel(tools.Last().Database);

                // The filter "a.png" narrows the explorer to a single view, and selecting that
                // view reaches the viewer of the same database.
                explorer.Filter = new BeldeVia.Training.Filter("a.png");
                explorer.SelectedView = explorer.Views.Single();
                // The viewer loads the selected sample's image and marking; the viewer of the
                // other tool's database gets no view.
                Assert.Equal(new byte[] { 1, 2, 3 }, viewer.Image.Data);
                Assert.Single(viewer.Marking.Views);
                Assert.Null(otherViewer.View);
                // Setting the filter also records it in the tool's recent filters.
                Assert.Equal("a.png", tools.First().RecentFilters.First().Value);

                // After Cleanup the viewer no longer follows the explorer, so clearing the
                // selection leaves its view in place.
                viewer.Cleanup();
                explorer.SelectedView = null;
                Assert.NotNull(viewer.View);
            }
        }

        [Fact]
        public void OverviewRatesArePercentages()
        {
            // The rate "0.875" becomes 87.5 in the current culture's format plus "%"; the expected
            // text is built the same way, so the test holds under any culture.
            Assert.Equal((87.5).ToString("0.0") + "%", DatabaseOverviewViewModel.Percent("0.875"));
            // An empty rate gives an empty string.
            Assert.Equal("", DatabaseOverviewViewModel.Percent(""));
        }
    }
}
