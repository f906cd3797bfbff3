using System;

namespace BeldeVia
{
    /// <summary>
    /// An image handed to or returned by the library: its encoded bytes and its size in pixels.
    /// </summary>
    public interface IImage : IDisposable
    {
        byte[] Data { get; }

        int Width { get; }

        int Height { get; }
    }

    /// <summary>
    /// Makes the caller's kind of image from the encoded bytes the library returns.
    /// </summary>
    public interface IImageFactory
    {
        IImage Create(byte[] data, int width, int height);
    }
}
