using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace BeldeVia
{
    /// <summary>
    /// What every control of a library offers, written over <see cref="ILibraryAccess"/> so that it
    /// works on a local library and through the service alike.
    /// </summary>
    public abstract class Control : IDisposable
    {
        protected Control(ILibraryAccess access)
        {
            Access = access;
        }

        protected ILibraryAccess Access { get; }

        /// <summary>
        /// The engine's version.
        /// </summary>
        public IVersion CLibraryVersion => new Version(Parse(Access.LibraryVersion()));

        public License License => new License(Access);

        /// <summary>
        /// The library's log: &lt;log start&gt; with &lt;rec level time&gt; records.
        /// </summary>
        public XmlDocument LogMessages
        {
            get
            {
                var document = new XmlDocument();
                document.LoadXml(Access.LogMessages());
                return document;
            }
        }

        public virtual void Dispose()
        {
        }

        /// <summary>
        /// The &lt;workspace&gt; elements the library lists.
        /// </summary>
        internal static IEnumerable<XmlElement> ListWorkspaces(ILibraryAccess access)
        {
            return Parse(access.ListWorkspaces()).ChildNodes.Cast<XmlElement>();
        }

        internal static XmlElement Parse(string xml)
        {
            var document = new XmlDocument();
            document.LoadXml(xml);
            return document.DocumentElement;
        }
    }
}
