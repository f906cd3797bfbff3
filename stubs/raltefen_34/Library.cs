// Stand-in for the RalteFen deep-learning engine, the native library raltefen_34.dll. It keeps the
// settings it is given, lists one CPU compute device, holds a licence that grants no feature and
// writes a log. No deep learning is rebuilt here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;

namespace RalteFen.Engine
{
    /// <summary>
    /// The engine's process-wide calls. Results are XML texts, errors are ArgumentException (a bad
    /// argument) or InvalidOperationException (a call the engine's state refuses).
    /// </summary>
    public static class Library
    {
        /// <summary>
        /// Log levels: 1 marks a warning.
        /// </summary>
        public const int Info = 0, Warning = 1, Debug = 2;

        private static readonly object sync = new object();
        private static readonly Dictionary<string, string> config = new Dictionary<string, string>();
        private static readonly List<string> devices = new List<string> { "CPU" };
        private static readonly List<string> selectedDevices = new List<string> { "CPU" };
        private static readonly DateTime start = DateTime.Now;
        private static readonly StringBuilder log = new StringBuilder();
        private static string debugFile;

        public static string Version()
        {
            var version = typeof(Library).Assembly.GetName().Version;
            return $"<version major=\"{version.Major}\" minor=\"{version.Minor}\" build=\"{version.Build}\" revision=\"{version.Revision}\"/>";
        }

        public static string ListComputeDevices()
        {
            lock (sync)
            {
                return "<devices>" + string.Concat(devices.Select(d => $"<device id=\"{d}\" selected=\"{selectedDevices.Contains(d).ToString().ToLowerInvariant()}\"/>")) + "</devices>";
            }
        }

        /// <summary>
        /// Selects the devices to compute on: with mode "OFF" the CPU only, else the listed ones (all when none is listed).
        /// </summary>
        public static void InitializeComputeDevices(string mode, IEnumerable<string> ids)
        {
            var unknown = ids.FirstOrDefault(id => !devices.Contains(id));
            if (unknown != null)
            {
                throw new ArgumentException($"Unknown compute device '{unknown}'.");
            }
            lock (sync)
            {
                selectedDevices.Clear();
                selectedDevices.AddRange(mode == "OFF" ? new[] { "CPU" } : ids.Any() ? ids : devices);
                Log(Info, $"compute devices initialized ({mode}): {string.Join(",", selectedDevices)}");
            }
        }

        /// <summary>
        /// The licence of this engine: no feature is granted.
        /// </summary>
        public static string License()
        {
            return "<license><feature name=\"GPUOptimization\" granted=\"false\"/></license>";
        }

        /// <summary>
        /// Sets one "key=value" setting.
        /// </summary>
        public static void GlobalConfig(string setting)
        {
            var separator = setting.IndexOf('=');
            if (separator <= 0)
            {
                throw new ArgumentException($"Invalid setting '{setting}', expected key=value.");
            }
            lock (sync)
            {
                config[setting.Substring(0, separator)] = setting.Substring(separator + 1);
                Log(Debug, "config " + setting);
            }
        }

        /// <summary>
        /// A licence update is signed for a dongle; this licence takes none.
        /// </summary>
        public static void ApplyLicenseUpdate(string update)
        {
            throw new InvalidOperationException("The licence update is not valid for this licence.");
        }

        /// <summary>
        /// Optimized GPU memory needs the GPUOptimization feature, which this licence never grants.
        /// </summary>
        public static void OptimizedGpuMemory(ulong bytes)
        {
            throw new InvalidOperationException("The licence does not grant the optimized GPU memory feature.");
        }

        /// <summary>
        /// With sink "Full" every log record is also written to the file, or to the error output when the file is "".
        /// </summary>
        public static void DebugInfos(string sink, string file)
        {
            lock (sync)
            {
                debugFile = sink == "Full" ? file : null;
                Log(Info, "debug infos " + sink);
            }
        }

        /// <summary>
        /// The log since the engine started: &lt;log start="..."&gt; with &lt;rec level time&gt; records, time an "h:m:s" offset.
        /// </summary>
        public static string LogMessages()
        {
            lock (sync)
            {
                return $"<log start=\"{start:o}\">{log}</log>";
            }
        }

        internal static void Log(int level, string text)
        {
            lock (sync)
            {
                if (level == Debug && !(config.TryGetValue("log_level", out var logLevel) && logLevel == "debug"))
                {
                    return;
                }
                var time = DateTime.Now - start;
                log.Append($"<rec level=\"{level}\" time=\"{(int)time.TotalHours}:{time.Minutes}:{time.Seconds}\">{SecurityElement.Escape(text)}</rec>");
                if (debugFile == "")
                {
                    Console.Error.WriteLine($"[{level}] {text}");
                }
                else if (debugFile != null)
                {
                    System.IO.File.AppendAllText(debugFile, $"[{level}] {text}\n");
                }
            }
        }
    }
}
