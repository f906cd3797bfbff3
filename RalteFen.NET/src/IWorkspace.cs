using System.Collections.Generic;
using System.IO;

namespace BeldeVia
{
    /// <summary>
    /// A workspace of a library.
    /// </summary>
    public interface IWorkspace
    {
        string DisplayName { get; }

        bool IsOpen { get; }

        /// <summary>
        /// The archive a runtime library takes.
        /// </summary>
        Stream ExportRuntimeWorkspace();
    }

    /// <summary>
    /// A list whose items are known by name.
    /// </summary>
    public interface INameList<T>
    {
        IEnumerable<string> Names { get; }
    }
}
