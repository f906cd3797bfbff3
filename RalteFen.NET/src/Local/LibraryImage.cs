namespace BeldeVia.Local
{
    /// <summary>
    /// The library's plain image: its encoded bytes.
    /// </summary>
    public class LibraryImage : IImage
    {
        private sealed class ImageFactory : IImageFactory
        {
            public IImage Create(byte[] data) => new LibraryImage(data);
        }

        public static IImageFactory Factory { get; } = new ImageFactory();

        public LibraryImage(byte[] data)
        {
            Data = data;
        }

        public byte[] Data { get; }
    }
}
