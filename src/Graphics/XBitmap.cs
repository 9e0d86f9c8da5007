using SkiaSharp;


namespace WelbeBex.Graphics;


/// <summary>
/// A decoded bitmap as the bitmap processor hands it between steps.
/// </summary>
public class XBitmap
{

    internal XBitmap(SKBitmap bitmap)
    {
        this.Bitmap = bitmap;
    }

    internal SKBitmap Bitmap { get; }

}   // type: XBitmap
