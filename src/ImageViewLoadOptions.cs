/*
 * Per-view load settings tied to one loader and one image source provider. They cover a cache
 * control, a placeholder bitmap, an ordered list of process tasks, and separate load animation
 * durations for memory cache, disk cache and origin loads.
 */
using Android.Graphics;


namespace WelbeBex.ImageLoader;


public class ImageViewLoadOptions
{

    internal ImageViewLoadOptions(ImageLoader loader, ImageSourceProvider sourceProvider)
    {
        this.Loader = loader;
        this.SourceProvider = sourceProvider;
    }


    internal ImageLoader Loader { get; }
    internal ImageSourceProvider SourceProvider { get; set; }


    public CacheControl CacheControl { get; set; }
    public Bitmap PlaceholderImage { get; set; }
    internal List<IProcessTask> ProcessTasks { get; } = new();

    public TimeSpan MemoryCacheLoadAnimationDuration { get; set; } = TimeSpan.Zero;
    public TimeSpan DiskCacheLoadAnimationDuration { get; set; } = TimeSpan.FromMilliseconds(100);
    public TimeSpan OriginLoadAnimationDuration { get; set; } = TimeSpan.FromMilliseconds(250);


    /// <summary>
    /// Tasks are kept in the order they are added.
    /// </summary>
    public void AddProcessTask(IProcessTask processTask)
    {
        this.ProcessTasks.Add(processTask);
    }


}   // type: ImageViewLoadOptions
