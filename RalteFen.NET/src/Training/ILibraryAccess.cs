using System.IO;

namespace BeldeVia.Training
{
    /// <summary>
    /// The calls of a training library. Streams, tools and samples are named by their names.
    /// </summary>
    public interface ILibraryAccess : BeldeVia.ILibraryAccess
    {
        void OpenWorkspace(WorkspaceName workspace, bool readOnly, ILibraryAccessContext context = null);

        /// <summary>
        /// Closes the workspace; unsaved changes are refused unless discarded.
        /// </summary>
        void CloseWorkspace(WorkspaceName workspace, bool discardChanges, ILibraryAccessContext context = null);

        /// <summary>
        /// Writes the workspace; an auto-save clears only its auto-save flag.
        /// </summary>
        void SaveWorkspace(WorkspaceName workspace, bool autoSave, ILibraryAccessContext context = null);

        /// <summary>
        /// The workspace's archive (".vwsa").
        /// </summary>
        Stream ExportWorkspaceToMemory(WorkspaceName workspace, bool withImages, ILibraryAccessContext context = null);

        /// <summary>
        /// &lt;streams&gt; with a &lt;stream name ready&gt; each, holding its &lt;tool name type channel_format&gt; chain.
        /// </summary>
        string ListStreams(WorkspaceName workspace, ILibraryAccessContext context = null);

        /// <summary>
        /// Runs the stream on an encoded image: &lt;sample width height&gt; with a &lt;view tool index width height&gt; per tool.
        /// </summary>
        string Process(WorkspaceName workspace, string stream, Stream image, int width, int height, ILibraryAccessContext context = null);

        /// <summary>
        /// &lt;views&gt; with a &lt;view sample index&gt; per view of the tool (per sample for an empty tool) under the filter.
        /// </summary>
        string ListViews(WorkspaceName workspace, string stream, string tool, string filter, string sortCriteria, bool ascending, ILibraryAccessContext context = null);

        /// <summary>
        /// The encoded image of a sample.
        /// </summary>
        Stream GetSampleImage(WorkspaceName workspace, string stream, string sample, ILibraryAccessContext context = null);

        /// <summary>
        /// &lt;marking width height&gt; with the tool's &lt;view&gt; elements of the sample.
        /// </summary>
        string GetMarking(WorkspaceName workspace, string stream, string tool, string sample, ILibraryAccessContext context = null);

        /// <summary>
        /// &lt;database_summary&gt; of the tool's database.
        /// </summary>
        string Summary(WorkspaceName workspace, string stream, string tool, ILibraryAccessContext context = null);
    }
}
