using System.IO;
using System.Windows.Media.Imaging;

namespace BeldeVia.UI
{
    /// <summary>
    /// An image for the library read from a file or made from the library's bytes, and shown by WPF.
    /// </summary>
    public class WpfImage : IImage
    {
        private sealed class ImageFactory : IImageFactory
        {
            public IImage Create(byte[] data, int width, int height) => new WpfImage(data);
        }

        /// <summary>
        /// Makes WPF images of what the library returns.
        /// </summary>
        public static IImageFactory Factory { get; } = new ImageFactory();

        private readonly BitmapSource bitmap;

        /// <summary>
        /// The image of a file (png, bmp, jpeg, tiff, gif).
        /// </summary>
        public WpfImage(string file) : this(File.ReadAllBytes(file))
        {
        }

        public WpfImage(byte[] data)
        {
            Data = data;
            bitmap = Overlays.Decode(data);
        }

        public byte[] Data { get; }

        public int Width => bitmap.PixelWidth;

        public int Height => bitmap.PixelHeight;

        public BitmapSource BitmapSource() => bitmap;

        public void Dispose()
        {
        }
    }
}
