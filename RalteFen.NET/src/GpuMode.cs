namespace BeldeVia
{
    /// <summary>
    /// How the library uses GPUs.
    /// </summary>
    public enum GpuMode
    {
        OFF,
        ON,
        SingleDevicePerTool,
    }

    /// <summary>
    /// Whether the optimized GPU memory size is set. The service reads Bytes and the GUI reads Set:
    /// both name the same value.
    /// </summary>
    public enum OptimizedGpuMemoryOverride
    {
        None,
        Set,
        Bytes = Set,
    }

    /// <summary>
    /// How much debug output the library writes.
    /// </summary>
    public enum DebugSink
    {
        None,
        Full,
    }
}

namespace BeldeVia
{
    /// <summary>
    /// What a stream's tools are used for: trained on their databases, or run on new images.
    /// </summary>
    public enum RunMode
    {
        Training,
        Run,
    }
}
