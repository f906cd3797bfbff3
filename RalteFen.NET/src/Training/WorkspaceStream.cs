using System.IO;
using System.Linq;
using System.Xml;

namespace BeldeVia.Training
{
    /// <summary>
    /// A stream of a workspace: its tool chain and its samples.
    /// </summary>
    public interface IStream
    {
        string Name { get; }

        IWorkspace Workspace { get; }

        ToolList Tools { get; }

        /// <summary>
        /// The samples of the stream.
        /// </summary>
        IDatabase Database { get; }

        /// <summary>
        /// True when the workspace is ready and the stream has tools to run.
        /// </summary>
        bool IsReady { get; }

        /// <summary>
        /// Runs the tool chain on an image.
        /// </summary>
        ISample Process(IImage image);
    }

    /// <summary>
    /// A stream as the library listed it.
    /// </summary>
    public class WorkspaceStream : IStream
    {
        private readonly Workspace workspace;
        private readonly bool ready;

        internal WorkspaceStream(Workspace workspace, XmlElement element)
        {
            this.workspace = workspace;
            Name = element.GetAttribute("name");
            ready = element.GetAttribute("ready") == "true";
            Tools = new ToolList(element.SelectNodes("tool").Cast<XmlElement>().Select(t => Tool.Create(this, t)).ToList());
            Database = new Database(this, null);
        }

        public string Name { get; }

        public IWorkspace Workspace => workspace;

        internal Workspace Owner => workspace;

        public ToolList Tools { get; }

        public IDatabase Database { get; }

        public bool IsReady => ready && workspace.IsReady;

        public ISample Process(IImage image)
        {
            var xml = workspace.Run(() => workspace.Access.Process(workspace.Name, Name, new MemoryStream(image.Data), image.Width, image.Height));
            return new Sample(image, Control.Parse(xml), Tools);
        }
    }
}
