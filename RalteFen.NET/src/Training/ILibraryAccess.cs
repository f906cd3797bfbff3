using System.IO;

namespace BeldeVia.Training
{
    /// <summary>
    /// The calls of a training library.
    /// </summary>
    public interface ILibraryAccess : BeldeVia.ILibraryAccess
    {
        /// <summary>
        /// Writes the workspace; an auto-save clears only its auto-save flag.
        /// </summary>
        void SaveWorkspace(WorkspaceName workspace, bool autoSave, ILibraryAccessContext context = null);

        /// <summary>
        /// The workspace's archive (".vwsa").
        /// </summary>
        Stream ExportWorkspaceToMemory(WorkspaceName workspace, bool withImages, ILibraryAccessContext context = null);

        /// <summary>
        /// The archive a runtime library takes.
        /// </summary>
        Stream ExportRuntimeWorkspaceToMemory(WorkspaceName workspace, ILibraryAccessContext context = null);
    }
}
