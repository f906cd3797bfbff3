/*
 * Carries out each training call on the engine in this process. Each method hands the call to
 * Store with the workspace's plain name, wrapped in the base class's Call, and every method
 * ignores its context argument. Images cross as byte arrays: Process copies the incoming stream
 * into memory before the call, and GetSampleImage wraps the bytes it gets back in a new
 * MemoryStream.
 */
using System.IO;

namespace BeldeVia.Training.Local
{
    /// <summary>
    /// A training library on the engine in this process.
    /// </summary>
    public class LibraryAccess : BeldeVia.Local.LibraryAccess, Training.ILibraryAccess
    {
        /// <summary>
        /// Create library access using a specific directory as workspace repository
        /// </summary>
        public LibraryAccess(IWorkspaceManager workspaceManager) : base(workspaceManager, false)
        {
        }

        public void OpenWorkspace(WorkspaceName workspace, bool readOnly, ILibraryAccessContext context = null)
        {
            Call(() => Store.Open(workspace.Name, readOnly));
        }

        public void CloseWorkspace(WorkspaceName workspace, bool discardChanges, ILibraryAccessContext context = null)
        {
            Call(() => Store.Close(workspace.Name, discardChanges));
        }

        public void SaveWorkspace(WorkspaceName workspace, bool autoSave, ILibraryAccessContext context = null)
        {
            Call(() => Store.Save(workspace.Name, autoSave));
        }

        public Stream ExportWorkspaceToMemory(WorkspaceName workspace, bool withImages, ILibraryAccessContext context = null)
        {
            return Call(() => Store.Export(workspace.Name, withImages));
        }

        public string ListStreams(WorkspaceName workspace, ILibraryAccessContext context = null)
        {
            return Call(() => Store.ListStreams(workspace.Name));
        }

        public string Process(WorkspaceName workspace, string stream, Stream image, int width, int height, ILibraryAccessContext context = null)
        {
            // The image is read into a memory buffer before Call runs, so the copy happens outside
            // the wrapped call. Reading starts at the stream's current position, so a stream
            // already at its end gives an empty array.
            var data = new MemoryStream();
            image.CopyTo(data);
            return Call(() => Store.Process(workspace.Name, stream, data.ToArray(), width, height));
        }

        public string ListViews(WorkspaceName workspace, string stream, string tool, string filter, string sortCriteria, bool ascending, ILibraryAccessContext context = null)
        {
            return Call(() => Store.ListViews(workspace.Name, stream, tool, filter, sortCriteria, ascending));
        }

        public Stream GetSampleImage(WorkspaceName workspace, string stream, string sample, ILibraryAccessContext context = null)
        {
            // The MemoryStream is built inside Call around the array that Store returns, so the
            // caller receives it positioned at its start.
            return Call(() => new MemoryStream(Store.SampleImage(workspace.Name, stream, sample)));
        }

        public string GetMarking(WorkspaceName workspace, string stream, string tool, string sample, ILibraryAccessContext context = null)
        {
            return Call(() => Store.Marking(workspace.Name, stream, tool, sample));
        }

        public string Summary(WorkspaceName workspace, string stream, string tool, ILibraryAccessContext context = null)
        {
            return Call(() => Store.Summary(workspace.Name, stream, tool));
        }
    }
}
