using System.Collections.Concurrent;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using WelbeBex.Graphics;


namespace WelbeBex.ImageLoader;


/// <summary>
/// Holds what every load shares: the options, the bitmap processor, the memory cache and the loads
/// that are running; a subclass turns the processed data into its kind of image.
/// </summary>
public abstract class ImageLoader<TImage>
    where TImage : class
{

    protected ImageLoader(ILogger logger, IOptions<ImageLoaderOptions> options, BitmapProcessor processor)
    {

        this.Log = logger;
        this.Options = options.Value;
        this.Processor = processor;
        this.MemoryCache = new MemoryCache<TImage>(this.Options.MemoryCacheMaxSize, this.GetByteSize);

    }


    private ILogger Log { get; }

    internal ImageLoaderOptions Options { get; }
    internal BitmapProcessor Processor { get; }
    internal MemoryCache<TImage> MemoryCache { get; }

    /// <summary>
    /// The load running for each cache key, so that a second request for it awaits the first.
    /// </summary>
    internal ConcurrentDictionary<string, Task<LoadResult<TImage>>> RunningTasks { get; } = new();


    public Pipeline<TImage> Load(IImageSource imageSource)
    {
        return new Pipeline<TImage>(this.Log, this, imageSource);
    }


    internal string GetResolvedDiskCacheDirectory()
    {

        string directory =
            this.Options.DiskCacheDirectory
            ?? Path.Combine(Path.GetTempPath(), "WelbeBex.ImageLoader");

        Directory.CreateDirectory(directory);

        return directory;

    }


    protected internal abstract Task<TImage> CreateImageAsync(Stream imageStream, CancellationToken cancellationToken);

    protected internal abstract int GetByteSize(TImage image);


}   // type: ImageLoader<TImage>
