/*
 * Holds an image as encoded bytes plus a stated width and height, without decoding or checking
 * them. The shared Factory lets code that only knows IImageFactory create such images.
 */
namespace BeldeVia.Local
{
    /// <summary>
    /// The library's plain image: its encoded bytes and size.
    /// </summary>
    public class LibraryImage : IImage
    {
        private sealed class ImageFactory : IImageFactory
        {
            public IImage Create(byte[] data, int width, int height) => new LibraryImage(data, width, height);
        }

        public static IImageFactory Factory { get; } = new ImageFactory();

        public LibraryImage(byte[] data, int width, int height)
        {
            // The given array is stored as is, so later changes to it show through Data.
            Data = data;
            Width = width;
            Height = height;
        }

        public byte[] Data { get; }

        public int Width { get; }

        public int Height { get; }

        /// <summary>
        /// Nothing to release, since only a managed array is held.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
