using SkiaSharp;


namespace WelbeBex.Graphics;


/// <summary>
/// Decodes, resizes, fills and encodes bitmaps through SkiaSharp.
/// </summary>
public class BitmapProcessor
{

    /// <summary>
    /// Reads through an SKManagedStream that leaves the stream open, as SKBitmap.Decode(Stream)
    /// does not.
    /// </summary>
    public Task<XBitmap> LoadFromStreamAsync(Stream stream)
    {

        SKBitmap bitmap =
            SKBitmap.Decode(new SKManagedStream(stream))
            ?? throw new InvalidDataException("The data could not be decoded as an image.");

        return Task.FromResult(new XBitmap(bitmap));

    }


    /// <summary>
    /// Scales to exactly Width x Height, whatever the bitmap's own proportions.
    /// </summary>
    public Task<XBitmap> ResizeAsync(XBitmap bitmap, XResizeOptions resizeOptions)
    {

        SKImageInfo info = bitmap.Bitmap.Info.WithSize(resizeOptions.Width, resizeOptions.Height);
        SKBitmap resized = bitmap.Bitmap.Resize(info, new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.None));

        return Task.FromResult(new XBitmap(resized));

    }


    /// <summary>
    /// Draws the bitmap over the colour, so the colour shows where the bitmap was transparent.
    /// </summary>
    public Task<XBitmap> FillBackgroundAsync(XBitmap bitmap, XColour colour)
    {

        SKBitmap filled = new(bitmap.Bitmap.Width, bitmap.Bitmap.Height);

        using (SKCanvas canvas = new(filled))
        {
            canvas.Clear(new SKColor(colour.Red, colour.Green, colour.Blue, colour.Alpha));
            canvas.DrawBitmap(bitmap.Bitmap, 0, 0);
        }

        return Task.FromResult(new XBitmap(filled));

    }


    public Task SaveAsPngAsync(XBitmap bitmap, Stream stream)
    {

        using SKData data = bitmap.Bitmap.Encode(SKEncodedImageFormat.Png, 100);
        data.SaveTo(stream);

        return Task.CompletedTask;

    }


}   // type: BitmapProcessor
