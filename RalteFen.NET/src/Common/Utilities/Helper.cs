using System;
using System.IO;

namespace BeldeVia.Common.Utilities
{
    /// <summary>
    /// Where the suite is installed.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// The RALTEFEN_ROOT environment variable, or the directory of the running program when it is not set.
        /// </summary>
        public static string GetRalteFenRootEnvironnementVariable()
        {
            return Environment.GetEnvironmentVariable("RALTEFEN_ROOT") ?? Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, '/'));
        }
    }
}
