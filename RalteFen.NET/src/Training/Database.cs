using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace BeldeVia.Training
{
    /// <summary>
    /// Samples of a stream, or views of a tool.
    /// </summary>
    public interface IDatabase
    {
        IStream Stream { get; }

        /// <summary>
        /// The keys of the views whose sample name contains the filter, sorted by "name" or "labeled".
        /// </summary>
        List<ViewKey> List(string filter, string sortCriteria, bool ascending);

        /// <summary>
        /// The image of the view's sample. The engine stand-in returns it as it was added, whatever the
        /// channel format and width.
        /// </summary>
        IImage GetViewImage(ViewKey key, string channelFormat, uint width);
    }

    /// <summary>
    /// The views of one tool.
    /// </summary>
    public interface IToolDatabase : IDatabase
    {
        ITool Tool { get; }

        /// <summary>
        /// &lt;database_summary&gt;: counts of views, trained and labeled views, and the tool's statistics.
        /// </summary>
        XmlDocument Summary();

        /// <summary>
        /// The tool's views of the key's sample.
        /// </summary>
        IMarking GetMarking(ViewKey key);
    }

    public interface IRedDatabase : IToolDatabase
    {
    }

    public interface IBlueDatabase : IToolDatabase
    {
    }

    public interface IGreenDatabase : IToolDatabase
    {
    }

    /// <summary>
    /// A database read from the library at each call.
    /// </summary>
    public class Database : IDatabase
    {
        private readonly WorkspaceStream stream;

        internal Database(WorkspaceStream stream, ITool tool)
        {
            this.stream = stream;
            Tool = tool;
        }

        public IStream Stream => stream;

        public ITool Tool { get; }

        private string ToolName => Tool?.Name ?? "";

        private Workspace Workspace => stream.Owner;

        public List<ViewKey> List(string filter, string sortCriteria, bool ascending)
        {
            var xml = Workspace.Access.ListViews(Workspace.Name, stream.Name, ToolName, filter, sortCriteria, ascending);
            return Control.Parse(xml).ChildNodes.Cast<XmlElement>().Select(v => new ViewKey(v.GetAttribute("sample"), int.Parse(v.GetAttribute("index")))).ToList();
        }

        public IImage GetViewImage(ViewKey key, string channelFormat, uint width)
        {
            var data = new MemoryStream();
            Workspace.Access.GetSampleImage(Workspace.Name, stream.Name, key.SampleName).CopyTo(data);
            var marking = Control.Parse(Workspace.Access.GetMarking(Workspace.Name, stream.Name, ToolName, key.SampleName));
            return Workspace.ImageFactory.Create(data.ToArray(), int.Parse(marking.GetAttribute("width")), int.Parse(marking.GetAttribute("height")));
        }

        public XmlDocument Summary()
        {
            var document = new XmlDocument();
            document.LoadXml(Workspace.Access.Summary(Workspace.Name, stream.Name, ToolName));
            return document;
        }

        public IMarking GetMarking(ViewKey key)
        {
            return new Marking(Control.Parse(Workspace.Access.GetMarking(Workspace.Name, stream.Name, ToolName, key.SampleName)), Tool?.Type);
        }
    }

    /// <summary>
    /// The views of one tool.
    /// </summary>
    public class ToolDatabase : Database, IToolDatabase
    {
        internal ToolDatabase(WorkspaceStream stream, ITool tool) : base(stream, tool)
        {
        }
    }

    public class RedDatabase : ToolDatabase, IRedDatabase
    {
        internal RedDatabase(WorkspaceStream stream, ITool tool) : base(stream, tool)
        {
        }
    }

    public class BlueDatabase : ToolDatabase, IBlueDatabase
    {
        internal BlueDatabase(WorkspaceStream stream, ITool tool) : base(stream, tool)
        {
        }
    }

    public class GreenDatabase : ToolDatabase, IGreenDatabase
    {
        internal GreenDatabase(WorkspaceStream stream, ITool tool) : base(stream, tool)
        {
        }
    }
}
