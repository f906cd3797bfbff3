using System.Collections.Generic;

namespace BeldeVia.Local
{
    /// <summary>
    /// A control of the engine in this process: it also sets the engine's compute devices and settings.
    /// </summary>
    public abstract class Control : BeldeVia.Control
    {
        private readonly LibraryAccess access;

        protected Control(LibraryAccess access, GpuMode gpuMode, List<string> gpuDevices, bool debugLogging) : base(access)
        {
            this.access = access;
            if (debugLogging)
            {
                GlobalConfig("log_level=debug");
            }
            InitializeComputeDevices(gpuMode, gpuDevices);
        }

        /// <summary>
        /// Sets one "key=value" setting of the engine.
        /// </summary>
        public void GlobalConfig(string setting)
        {
            access.GlobalConfig(setting);
        }

        public void InitializeComputeDevices(GpuMode gpuMode, List<string> devices)
        {
            access.InitializeComputeDevices(gpuMode, devices);
        }

        public void OptimizedGPUMemory(ulong bytes)
        {
            access.OptimizedGpuMemory(bytes);
        }

        /// <summary>
        /// The largest block of optimized GPU memory one tool may take.
        /// </summary>
        public void OptimizedGPUMemoryMaxBinSize(ulong bytes)
        {
            access.GlobalConfig("optimized_gpu_memory_max_bin_size=" + bytes);
        }
    }
}
