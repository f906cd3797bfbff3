using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace BeldeVia.Training
{
    /// <summary>
    /// A size in pixels.
    /// </summary>
    public struct Size
    {
        public Size(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; }

        public double Height { get; }
    }

    /// <summary>
    /// The size of a sample's image.
    /// </summary>
    public class ImageInfo
    {
        public int Width { get; internal set; }

        public int Height { get; internal set; }
    }

    /// <summary>
    /// A view of a sample: the part of its image one tool looks at.
    /// </summary>
    public interface IView
    {
        int Index { get; }

        Size Size { get; }
    }

    /// <summary>
    /// A view the user can label and put into the training set.
    /// </summary>
    public interface ILabeledView : IView
    {
        bool Train { get; }

        /// <summary>
        /// The labels' class, tag or feature names.
        /// </summary>
        IReadOnlyList<string> Labels { get; }
    }

    /// <summary>
    /// The views one tool has of a sample.
    /// </summary>
    public interface IMarking
    {
        ImageInfo ImageInfo { get; }

        IList<IView> Views { get; }
    }

    /// <summary>
    /// An image that a stream processed, with each tool's marking.
    /// </summary>
    public interface ISample
    {
        IImage Image { get; }

        IReadOnlyDictionary<string, IMarking> Markings { get; }
    }

    /// <summary>
    /// A view as the library described it.
    /// </summary>
    public class View : ILabeledView
    {
        internal View(XmlElement element)
        {
            Index = Number(element, "index");
            Size = new Size(Number(element, "width"), Number(element, "height"));
            Train = element.GetAttribute("train") == "true";
            Labels = element.SelectNodes("label").Cast<XmlElement>().Select(l => l.GetAttribute("class") + l.GetAttribute("tag") + l.GetAttribute("feature")).ToList();
        }

        public int Index { get; }

        public Size Size { get; }

        public bool Train { get; }

        public IReadOnlyList<string> Labels { get; }

        internal static int Number(XmlElement element, string attribute)
        {
            return int.TryParse(element.GetAttribute(attribute), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : 0;
        }
    }

    /// <summary>
    /// A marking as the library described it: &lt;marking width height&gt; with its &lt;view&gt; elements.
    /// </summary>
    public class Marking : IMarking
    {
        internal Marking(XmlElement element, IEnumerable<XmlElement> views = null)
        {
            ImageInfo = new ImageInfo { Width = View.Number(element, "width"), Height = View.Number(element, "height") };
            Views = (views ?? element.SelectNodes("view").Cast<XmlElement>()).Select(v => (IView)new View(v)).OrderBy(v => v.Index).ToList();
        }

        public ImageInfo ImageInfo { get; }

        public IList<IView> Views { get; }
    }

    /// <summary>
    /// A processed image: the library's &lt;sample&gt; with a marking per tool.
    /// </summary>
    public class Sample : ISample
    {
        internal Sample(IImage image, XmlElement element)
        {
            Image = image;
            Markings = element.SelectNodes("view").Cast<XmlElement>().GroupBy(v => v.GetAttribute("tool"))
                .ToDictionary(g => g.Key, g => (IMarking)new Marking(element, g));
        }

        public IImage Image { get; }

        public IReadOnlyDictionary<string, IMarking> Markings { get; }
    }
}
