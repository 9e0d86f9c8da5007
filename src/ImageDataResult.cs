/*
 * Pairs the PNG stream that a source returns with the cache control that source supplies for it.
 */
namespace WelbeBex.ImageLoader;


public class ImageDataResult
{

    public ImageDataResult(PngDataStream imageStream, CacheControl cacheControl)
    {
        this.ImageStream = imageStream;
        this.CacheControl = cacheControl;
    }

    public PngDataStream ImageStream { get; }
    public CacheControl CacheControl { get; }

}   // type: ImageDataResult
