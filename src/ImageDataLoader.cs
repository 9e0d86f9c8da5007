/*
 * An image loader whose image type is the raw byte array, so no decoding happens. The stream's
 * contents are copied into an array, and the array length is reported as the image's byte size.
 */
using System.IO;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using WelbeBex.Graphics;


namespace WelbeBex.ImageLoader;


public class ImageDataLoader : ImageLoader<byte[]>
{

    public ImageDataLoader(ILogger<ImageDataLoader> logger, IOptions<ImageLoaderOptions> options)
        : base(logger, options, new BitmapProcessor())
    {
    }


    public ImageDataLoader(ILogger logger, ImageLoaderOptions options)
        : base(logger, Microsoft.Extensions.Options.Options.Create(options), new BitmapProcessor())
    {
    }


    protected internal override async Task<byte[]> CreateImageAsync(Stream imageStream, CancellationToken cancellationToken)
    {

        // MemoryStream.ToArray copies the whole contents whatever the Position. Other streams are
        // copied from their current position in 4096-byte chunks.
        if (imageStream is MemoryStream memStream)
            return memStream.ToArray();

        using MemoryStream tempMemStream = new();
        await imageStream.CopyToAsync(tempMemStream, 4096, cancellationToken);

        return tempMemStream.ToArray();

    }


    protected internal override int GetByteSize(byte[] image)
    {
        return image.Length;
    }


}   // type: ImageDataLoader
