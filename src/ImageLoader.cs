using Android.Graphics;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using WelbeBex.Graphics;


namespace WelbeBex.ImageLoader;


/// <summary>
/// Loader for Android apps, whose image is a decoded Android bitmap.
/// </summary>
public class ImageLoader : ImageLoader<Bitmap>
{

    public ImageLoader(ILogger<ImageLoader> logger, IOptions<ImageLoaderOptions> options)
        : base(logger, options, new BitmapProcessor())
    {
    }


    public ImageLoader(ILogger logger, ImageLoaderOptions options)
        : base(logger, Microsoft.Extensions.Options.Options.Create(options), new BitmapProcessor())
    {
    }


    protected internal override async Task<Bitmap> CreateImageAsync(Stream imageStream, CancellationToken cancellationToken)
    {

        Bitmap? bitmap = await BitmapFactory.DecodeStreamAsync(imageStream);

        return bitmap ?? throw new InvalidDataException("The data could not be decoded as an image.");

    }


    protected internal override int GetByteSize(Bitmap image)
    {
        return image.ByteCount;
    }


}   // type: ImageLoader
