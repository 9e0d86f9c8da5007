// Stand-in for Android's Android.Graphics.BitmapFactory (the platform does not run here); it
// decodes through SkiaSharp to learn the image's real size.
using SkiaSharp;


namespace Android.Graphics;


public static class BitmapFactory
{

    /// <summary>
    /// Returns null when the data is no image and leaves the stream open, as Android does.
    /// </summary>
    public static Task<Bitmap?> DecodeStreamAsync(Stream stream)
    {

        using SKBitmap? decoded = SKBitmap.Decode(new SKManagedStream(stream));

        return Task.FromResult(decoded == null ? null : new Bitmap(decoded.Width, decoded.Height));

    }

}   // type: BitmapFactory
