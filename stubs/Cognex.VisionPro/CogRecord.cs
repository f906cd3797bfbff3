// Stand-in for VisionPro's records: a record holds an annotated content (an image, a graphic...) and
// its sub-records, as a tool's results are handed to a display.
using System;
using System.Collections.Generic;

namespace Cognex.VisionPro
{
    /// <summary>
    /// A node of a record tree.
    /// </summary>
    public interface ICogRecord
    {
        string Annotation { get; set; }

        object Content { get; set; }

        Type ContentType { get; set; }

        IList<ICogRecord> SubRecords { get; }
    }

    /// <summary>
    /// An image VisionPro can display.
    /// </summary>
    public interface ICogImage
    {
        int Width { get; }

        int Height { get; }
    }

    /// <summary>
    /// A plain record.
    /// </summary>
    public class CogRecord : ICogRecord
    {
        public CogRecord(string annotation, object content, IEnumerable<ICogRecord> subRecords)
        {
            Annotation = annotation;
            Content = content;
            ContentType = content?.GetType() ?? typeof(object);
            SubRecords = new List<ICogRecord>(subRecords);
        }

        public string Annotation { get; set; }

        public object Content { get; set; }

        public Type ContentType { get; set; }

        public IList<ICogRecord> SubRecords { get; }
    }

    /// <summary>
    /// An 8-bit grey image of a size.
    /// </summary>
    public class CogImage8Grey : ICogImage
    {
        public CogImage8Grey(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }

        public int Height { get; }
    }
}
