/*
 * The GUI options are declared as Option objects, and their values come from the base parser.
 * Parsed then derives OptimizedGpuMemoryOverride, which has no option name of its own, from
 * whether --optimized-gpu-memory was given. OptimizedGpuMemoryBytes converts the megabyte value,
 * so 512 gives 512 × 1024 × 1024 = 536870912 bytes.
 */
using System.Collections.Generic;
using BeldeVia.Common.CommandLine;

namespace BeldeVia.Training.GUI
{
    /// <summary>
    /// The options of the training GUI; other arguments (".vwsa" files) are left to the program.
    /// </summary>
    public class RalteFenGuiCommandLineOptions : CommandLineOptions
    {
        public Option<string> SetLocale { get; } = new Option<string>("set-locale", "Language of the GUI: zh, or any other value for English.");
        public Option<bool?> EnablePreviewMode { get; } = new Option<bool?>("enable-preview-mode", "Show (=true) or hide (=false) the preview features from now on.");
        public Option<bool> DebugLogging { get; } = new Option<bool>("debug-logging", "Log debug messages.");
        /// <summary>
        /// When the option is not given, SingleDevicePerTool is used.
        /// </summary>
        public Option<GpuMode> GpuMode { get; } = new Option<GpuMode>("gpu-mode", "OFF, ON or SingleDevicePerTool (default).", BeldeVia.GpuMode.SingleDevicePerTool);
        public Option<IEnumerable<string>> GpuDevices { get; } = new Option<IEnumerable<string>>("gpu-devices", "Comma separated ids of the compute devices to use.", new string[0]);
        public Option<ulong> OptimizedGpuMemoryMegaBytes { get; } = new Option<ulong>("optimized-gpu-memory", "Megabytes of optimized GPU memory (needs the licence feature).");
        /// <summary>
        /// With a null name, this option can't be given on the command line; only Parsed sets it.
        /// </summary>
        public Option<OptimizedGpuMemoryOverride> OptimizedGpuMemoryOverride { get; } = new Option<OptimizedGpuMemoryOverride>(null, "Set once --optimized-gpu-memory is given.");
        public Option<ulong> OptimizedGpuMemoryMaxBinSizeBytes { get; } = new Option<ulong>("optimized-gpu-memory-max-bin-size", "Largest block of optimized GPU memory one tool takes, in bytes.");
        public Option<string> TrainingImageCachePath { get; } = new Option<string>("training-image-cache-path", "Directory where training caches its images.");

        /// <summary>
        /// Optimized GPU memory in bytes.
        /// </summary>
        public ulong OptimizedGpuMemoryBytes => OptimizedGpuMemoryMegaBytes.Value * 1024 * 1024;

        /// <summary>
        /// True when the largest block size was given.
        /// </summary>
        public bool OptimizedGpuMemoryMaxBinSizeOverride => OptimizedGpuMemoryMaxBinSizeBytes.IsSet;

        protected override void Parsed()
        {
            // IsSet is tested rather than the value, so an explicit 0 still sets the override.
            if (OptimizedGpuMemoryMegaBytes.IsSet)
            {
                OptimizedGpuMemoryOverride.Value = BeldeVia.OptimizedGpuMemoryOverride.Set;
            }
            // The override is set before the base step, so whatever the base does after parsing
            // already sees it.
            base.Parsed();
        }
    }
}
