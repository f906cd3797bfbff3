using System.Collections.Generic;
using System.IO;

namespace BeldeVia.Training
{
    /// <summary>
    /// A training workspace.
    /// </summary>
    public interface IWorkspace : BeldeVia.IWorkspace
    {
        bool IsModified { get; }

        bool IsModifiedSinceAutoSave { get; }

        /// <summary>
        /// True while a call on the workspace runs.
        /// </summary>
        bool IsBusy { get; }

        /// <summary>
        /// True when the workspace is open and no call on it runs.
        /// </summary>
        bool IsReady { get; }

        void Open(bool readOnly);

        /// <summary>
        /// Writes the workspace; an auto-save clears only <see cref="IsModifiedSinceAutoSave"/>.
        /// </summary>
        void Save(bool autoSave);

        /// <summary>
        /// Closes the workspace, saving it first when asked; unsaved changes are refused unless discarded.
        /// </summary>
        void Close(bool discardChanges, bool save);

        /// <summary>
        /// The workspace's archive (".vwsa").
        /// </summary>
        Stream Export(bool withImages);

        IReadOnlyList<IStream> Streams { get; }
    }
}
