using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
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

        /// <summary>
        /// Where the view lies in the sample's image.
        /// </summary>
        Matrix Pose { get; }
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
    /// A region a Red tool found.
    /// </summary>
    public interface IRegion
    {
        string Name { get; }
        double Score { get; }
        double Area { get; }
        Point Center { get; }
        IReadOnlyList<Point> Outer { get; }
    }

    /// <summary>
    /// A feature a Blue tool found.
    /// </summary>
    public interface IFeature
    {
        string Name { get; }
        double Score { get; }
        Point Position { get; }
        double Angle { get; }
        Size Size { get; }
    }

    /// <summary>
    /// Features a Blue tool matched to one of its models.
    /// </summary>
    public interface IModelMatch
    {
        string ModelName { get; }
        double Score { get; }
        IReadOnlyList<IFeature> Features { get; }
    }

    /// <summary>
    /// A match of a node model, placed by an affine transform.
    /// </summary>
    public interface INodeModelMatch : IModelMatch
    {
        double Orientation { get; }
        double Scale { get; }
        Point Position { get; }
        double AspectRatio { get; }
        double Shear { get; }
    }

    /// <summary>
    /// A match of a read model.
    /// </summary>
    public interface IReadModelMatch : IModelMatch
    {
        Point Position { get; }
    }

    /// <summary>
    /// A view of a Red tool: the regions it found.
    /// </summary>
    public interface IRedView : ILabeledView
    {
        IReadOnlyList<IRegion> Regions { get; }
    }

    /// <summary>
    /// A view of a Blue tool: the features it found and their matches.
    /// </summary>
    public interface IBlueView : ILabeledView
    {
        IReadOnlyList<IFeature> Features { get; }

        IReadOnlyList<IModelMatch> Matches { get; }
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

        /// <summary>
        /// The tools of the stream that processed the image.
        /// </summary>
        IEnumerable<ITool> Tools { get; }

        IReadOnlyDictionary<string, IMarking> Markings { get; }
    }

    /// <summary>
    /// A view as the library described it: &lt;view index x y width height train&gt; with its labels.
    /// The engine learns nothing, so the views of Red and Blue tools carry no results.
    /// </summary>
    public class View : ILabeledView
    {
        internal View(XmlElement element)
        {
            Index = Number(element, "index");
            Size = new Size(Number(element, "width"), Number(element, "height"));
            Pose = new Matrix(1, 0, 0, 1, Number(element, "x"), Number(element, "y"));
            Train = element.GetAttribute("train") == "true";
            Labels = element.SelectNodes("label").Cast<XmlElement>().Select(l => l.GetAttribute("class") + l.GetAttribute("tag") + l.GetAttribute("feature")).ToList();
        }

        /// <summary>
        /// A view of a tool of the type.
        /// </summary>
        internal static IView Create(XmlElement element, string toolType)
        {
            return toolType == "Red" ? new RedView(element) : toolType == "Blue" ? new BlueView(element) : new View(element);
        }

        public int Index { get; }

        public Size Size { get; }

        public Matrix Pose { get; }

        public bool Train { get; }

        public IReadOnlyList<string> Labels { get; }

        internal static int Number(XmlElement element, string attribute)
        {
            return int.TryParse(element.GetAttribute(attribute), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : 0;
        }
    }

    public class RedView : View, IRedView
    {
        internal RedView(XmlElement element) : base(element)
        {
        }

        public IReadOnlyList<IRegion> Regions { get; } = new IRegion[0];
    }

    public class BlueView : View, IBlueView
    {
        internal BlueView(XmlElement element) : base(element)
        {
        }

        public IReadOnlyList<IFeature> Features { get; } = new IFeature[0];

        public IReadOnlyList<IModelMatch> Matches { get; } = new IModelMatch[0];
    }

    /// <summary>
    /// A marking as the library described it: &lt;marking width height&gt; with its &lt;view&gt; elements.
    /// </summary>
    public class Marking : IMarking
    {
        internal Marking(XmlElement element, string toolType, IEnumerable<XmlElement> views = null)
        {
            ImageInfo = new ImageInfo { Width = View.Number(element, "width"), Height = View.Number(element, "height") };
            Views = (views ?? element.SelectNodes("view").Cast<XmlElement>()).Select(v => View.Create(v, toolType)).OrderBy(v => v.Index).ToList();
        }

        public ImageInfo ImageInfo { get; }

        public IList<IView> Views { get; }
    }

    /// <summary>
    /// A processed image: the library's &lt;sample&gt; with a marking per tool.
    /// </summary>
    public class Sample : ISample
    {
        internal Sample(IImage image, XmlElement element, ToolList tools)
        {
            Image = image;
            Tools = tools;
            Markings = element.SelectNodes("view").Cast<XmlElement>().GroupBy(v => v.GetAttribute("tool"))
                .ToDictionary(g => g.Key, g => (IMarking)new Marking(element, tools.Descendants.First(t => t.Name == g.Key).Type, g));
        }

        public IImage Image { get; }

        public IEnumerable<ITool> Tools { get; }

        public IReadOnlyDictionary<string, IMarking> Markings { get; }
    }
}
