/*
 * Turns each training call into a request to the service. The request is named after the method
 * through nameof and carries its arguments as an anonymous object. Calls without a result go
 * through Connection.Call, calls returning XML text go through Connection.Text, and calls
 * returning an archive or an image go through Connection.Data. The context argument is never sent,
 * and every request is sent with Area.
 */
using System.IO;
using BeldeVia.Remote.Client.Http;

namespace BeldeVia.Training.Remote.Client
{
    /// <summary>
    /// A training library whose every call is a request to the service.
    /// </summary>
    public class LibraryAccess : BeldeVia.Remote.Client.Http.LibraryAccess, Training.ILibraryAccess
    {
        public LibraryAccess(Connection connection) : base(connection, "training")
        {
        }

        /// <summary>
        /// The request name comes from nameof, so renaming any method here changes the name the
        /// service receives; the method names must stay matched with the service's.
        /// </summary>
        public void OpenWorkspace(WorkspaceName workspace, bool readOnly, ILibraryAccessContext context = null) => Connection.Call(Area, nameof(OpenWorkspace), new { workspace, readOnly });

        public void CloseWorkspace(WorkspaceName workspace, bool discardChanges, ILibraryAccessContext context = null) => Connection.Call(Area, nameof(CloseWorkspace), new { workspace, discardChanges });

        public void SaveWorkspace(WorkspaceName workspace, bool autoSave, ILibraryAccessContext context = null) => Connection.Call(Area, nameof(SaveWorkspace), new { workspace, autoSave });

        public Stream ExportWorkspaceToMemory(WorkspaceName workspace, bool withImages, ILibraryAccessContext context = null) => Connection.Data(Area, nameof(ExportWorkspaceToMemory), new { workspace, withImages });

        public string ListStreams(WorkspaceName workspace, ILibraryAccessContext context = null) => Connection.Text(Area, nameof(ListStreams), new { workspace });

        /// <summary>
        /// The image stream is put into the argument object as it is; unlike the local access, it
        /// is not copied to a byte array first.
        /// </summary>
        public string Process(WorkspaceName workspace, string stream, Stream image, int width, int height, ILibraryAccessContext context = null) => Connection.Text(Area, nameof(Process), new { workspace, stream, image, width, height });

        public string ListViews(WorkspaceName workspace, string stream, string tool, string filter, string sortCriteria, bool ascending, ILibraryAccessContext context = null) => Connection.Text(Area, nameof(ListViews), new { workspace, stream, tool, filter, sortCriteria, ascending });

        public Stream GetSampleImage(WorkspaceName workspace, string stream, string sample, ILibraryAccessContext context = null) => Connection.Data(Area, nameof(GetSampleImage), new { workspace, stream, sample });

        public string GetMarking(WorkspaceName workspace, string stream, string tool, string sample, ILibraryAccessContext context = null) => Connection.Text(Area, nameof(GetMarking), new { workspace, stream, tool, sample });

        public string Summary(WorkspaceName workspace, string stream, string tool, ILibraryAccessContext context = null) => Connection.Text(Area, nameof(Summary), new { workspace, stream, tool });
    }
}
