using System.Reflection;
using System.Xml;

namespace BeldeVia
{
    /// <summary>
    /// A version number.
    /// </summary>
    public interface IVersion
    {
        int Major { get; }
        int Minor { get; }
        int Build { get; }
        int Revision { get; }
    }

    /// <summary>
    /// Version of this suite, or a version read from the library's XML; a library version nested
    /// in that XML is printed beside it.
    /// </summary>
    public class Version : IVersion
    {
        /// <summary>
        /// The version of this suite.
        /// </summary>
        public Version()
        {
            var version = typeof(Version).Assembly.GetName().Version;
            Major = version.Major;
            Minor = version.Minor;
            Build = version.Build;
            Revision = version.Revision;
        }

        /// <summary>
        /// The version an element such as &lt;version major="3" minor="4" build="0" revision="0"&gt; holds.
        /// </summary>
        public Version(XmlElement element)
        {
            Major = int.Parse(element.GetAttribute("major"));
            Minor = int.Parse(element.GetAttribute("minor"));
            Build = int.Parse(element.GetAttribute("build"));
            Revision = int.Parse(element.GetAttribute("revision"));
            if (element["library"] is XmlElement library)
            {
                Library = new Version(library);
            }
        }

        public int Major { get; }
        public int Minor { get; }
        public int Build { get; }
        public int Revision { get; }

        /// <summary>
        /// The engine's version, when the XML held it.
        /// </summary>
        public Version Library { get; }

        public override string ToString()
        {
            var text = $"{Major}.{Minor}.{Build}.{Revision}";
            return Library == null ? text : $"RalteFen Suite v{text}, library v{Library}";
        }
    }
}
