using Microsoft.Extensions.Logging;


namespace WelbeBex.ImageLoader;


public class ImageLoaderOptions
{

    /// <summary>
    /// The level at which the pipeline logs its progress messages.
    /// </summary>
    public LogLevel LogLevel { get; set; } = LogLevel.Debug;

    public bool MemoryCacheEnabled { get; set; } = true;

    /// <summary>
    /// In bytes, as the loader measures its images.
    /// </summary>
    public long MemoryCacheMaxSize { get; set; } = 64 * 1024 * 1024;

    public bool DiskCacheEnabled { get; set; } = true;

    /// <summary>
    /// Null uses a folder under the system's temp path.
    /// </summary>
    public string? DiskCacheDirectory { get; set; }

}   // type: ImageLoaderOptions
