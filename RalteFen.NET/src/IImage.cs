namespace BeldeVia
{
    /// <summary>
    /// An image handed to or returned by the library, as its encoded bytes.
    /// </summary>
    public interface IImage
    {
        byte[] Data { get; }
    }

    /// <summary>
    /// Makes the caller's kind of image from the encoded bytes the library returns.
    /// </summary>
    public interface IImageFactory
    {
        IImage Create(byte[] data);
    }
}
