/*
 * Declares the service's command-line options with their names, help texts and defaults, and
 * adjusts them after parsing. The runtime-only and enable-runtime options are declared as
 * excluding each other. When an optimized GPU memory size is given, Parsed also sets the nameless
 * override option to bytes, and OptimizedGpuMemoryBytes converts the megabyte value to bytes.
 */
using System.Collections.Generic;
using BeldeVia.Common.CommandLine;

namespace BeldeVia.Training.Service
{
	/// <summary>
	/// The options of the RalteFen Suite Service.
	/// </summary>
	public class RalteFenServiceCommandLineOptions : CommandLineOptions
	{
		public Option<bool> HelpRequested { get; } = new Option<bool>("help", "Show this help.");
		public Option<bool> VersionRequested { get; } = new Option<bool>("version", "Show the versions of the service and of the library.");
		public Option<string> HttpAddress { get; } = new Option<string>("http-address", "Address to listen at (default http://localhost:8080/).", "http://localhost:8080/");
		public Option<string> HttpsAddress { get; } = new Option<string>("https-address", "Secure address to listen at as well.");
		public Option<bool> RuntimeOnly { get; } = new Option<bool>("runtime-only", "Serve runtime workspaces only.");
		public Option<bool> EnableRuntime { get; } = new Option<bool>("enable-runtime", "Serve runtime workspaces beside the training workspaces.");
		public Option<string> TrainingWorkspacePath { get; } = new Option<string>("training-workspace-path", "Directory of the training workspaces.");
		public Option<string> RuntimeWorkspacePath { get; } = new Option<string>("runtime-workspace-path", "Directory of the runtime workspaces.");
		public Option<string> TrainingImageCachePath { get; } = new Option<string>("training-image-cache-path", "Directory where training caches its images.");
		public Option<int> AutoSaveInterval { get; } = new Option<int>("auto-save-interval", "Minutes between auto-saves of modified workspaces, 0 for none (default 10).", 10);
		public Option<GpuMode> GpuMode { get; } = new Option<GpuMode>("gpu-mode", "OFF, ON or SingleDevicePerTool (default).", BeldeVia.GpuMode.SingleDevicePerTool);
		/// <summary>
		/// The defaults are empty arrays, so when the option is not given the device list is empty
		/// rather than null.
		/// </summary>
		public Option<IEnumerable<string>> GpuDevices { get; } = new Option<IEnumerable<string>>("gpu-devices", "Comma separated ids of the compute devices to use.", new string[0]);
		public Option<IEnumerable<string>> DLagen1Devices { get; } = new Option<IEnumerable<string>>("dlagen1-devices", "Comma separated ids of compute devices initialized with GPU mode ON.", new string[0]);
		/// <summary>
		/// The value is in megabytes; OptimizedGpuMemoryBytes multiplies it by 1024 twice, so 512
		/// gives 536870912 bytes.
		/// </summary>
		public Option<ulong> OptimizedGpuMemoryMegaBytes { get; } = new Option<ulong>("optimized-gpu-memory", "Megabytes of optimized GPU memory (needs the licence feature).");
		/// <summary>
		/// This option is given no name; Parsed sets it when the megabyte option is set.
		/// </summary>
		public Option<OptimizedGpuMemoryOverride> OptimizedGpuMemoryOverride { get; } = new Option<OptimizedGpuMemoryOverride>(null, "Set once --optimized-gpu-memory is given.");
		public Option<int> MaxProcessCount { get; } = new Option<int>("max-process-count", "Most processes the library runs at once.");
		public Option<bool> DebugLogging { get; } = new Option<bool>("debug-logging", "Log debug messages.");
		public Option<bool> DevelLogging { get; } = new Option<bool>("devel-logging", "Write the library's full debug output.");

		/// <summary>
		/// Optimized GPU memory in bytes.
		/// </summary>
		public ulong OptimizedGpuMemoryBytes => OptimizedGpuMemoryMegaBytes.Value * 1024 * 1024;

		/// <summary>
		/// Each inner array lists option names that exclude one another; here the only pair is the
		/// two runtime options.
		/// </summary>
		protected override IEnumerable<string[]> ExclusiveOptions => new[] { new[] { "runtime-only", "enable-runtime" } };

		protected override void Parsed()
		{
			if (OptimizedGpuMemoryMegaBytes.IsSet)
			{
				// The override is set before base.Parsed runs, so whatever the base does on
				// parsing already sees it.
				OptimizedGpuMemoryOverride.Value = BeldeVia.OptimizedGpuMemoryOverride.Bytes;
			}
			base.Parsed();
		}
	}
}
