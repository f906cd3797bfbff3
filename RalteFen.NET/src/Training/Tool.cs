using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;

namespace BeldeVia.Training
{
    /// <summary>
    /// A tool of a stream: "Red", "Blue" or "Green", with the database of its views.
    /// </summary>
    public interface ITool
    {
        string Name { get; }

        string Type { get; }

        IStream Stream { get; }

        IToolDatabase Database { get; }

        /// <summary>
        /// The filters recently used on the tool's database.
        /// </summary>
        ObservableCollection<Filter> RecentFilters { get; }

        ToolParameters Parameters { get; }
    }

    /// <summary>
    /// The parameters of a tool.
    /// </summary>
    public class ToolParameters
    {
        /// <summary>
        /// The channel format the tool reads images in, such as "RGB" or "Gray".
        /// </summary>
        public string ChannelFormat { get; internal set; }
    }

    /// <summary>
    /// A tool as the library listed it.
    /// </summary>
    public class Tool : ITool
    {
        private Tool(WorkspaceStream stream, XmlElement element)
        {
            Stream = stream;
            Name = element.GetAttribute("name");
            Type = element.GetAttribute("type");
            Parameters = new ToolParameters { ChannelFormat = element.GetAttribute("channel_format") };
        }

        internal static Tool Create(WorkspaceStream stream, XmlElement element)
        {
            var tool = new Tool(stream, element);
            tool.Database = tool.Type == "Red" ? new RedDatabase(stream, tool)
                : tool.Type == "Blue" ? new BlueDatabase(stream, tool)
                : tool.Type == "Green" ? (ToolDatabase)new GreenDatabase(stream, tool)
                : throw new InvalidArgumentException($"Unknown tool type '{tool.Type}'.");
            return tool;
        }

        public string Name { get; }

        public string Type { get; }

        public IStream Stream { get; }

        public IToolDatabase Database { get; private set; }

        public ObservableCollection<Filter> RecentFilters { get; } = new ObservableCollection<Filter>();

        public ToolParameters Parameters { get; }
    }

    /// <summary>
    /// The tools of a stream, in chain order.
    /// </summary>
    public class ToolList : IEnumerable<ITool>
    {
        private readonly List<Tool> tools;

        internal ToolList(List<Tool> tools)
        {
            this.tools = tools;
        }

        /// <summary>
        /// Every tool of the chain.
        /// </summary>
        public IEnumerable<ITool> Descendants => tools;

        public IEnumerator<ITool> GetEnumerator() => tools.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
