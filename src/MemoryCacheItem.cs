/*
 * Pairs a loaded image with its optional cache control for the memory cache. A null control is
 * treated by the pipeline as never expiring.
 */
namespace WelbeBex.ImageLoader;


internal class MemoryCacheItem<TImage>
    where TImage : class
{

    public MemoryCacheItem(TImage image, CacheControl? cacheControl)
    {
        this.Image = image;
        this.CacheControl = cacheControl;
    }

    public TImage Image { get; }
    public CacheControl? CacheControl { get; }

}   // type: MemoryCacheItem<TImage>
