using Android.Graphics;
using Android.Views.Animations;
using Android.Widget;


namespace WelbeBex.ImageLoader;


public static class ImageViewExtensions
{

    /// <summary>
    /// Shows the placeholder, if any, at once, then loads the image that the provider's source gives
    /// for the view's size and fades it in over the duration for where it came from. A failed or
    /// cancelled load leaves the placeholder; the result is returned either way.
    /// </summary>
    public static async Task<LoadResult<Bitmap>> LoadImageAsync(
        this ImageView imageView,
        ImageLoader loader,
        ImageSourceProvider sourceProvider,
        Action<ImageViewLoadOptions>? configure = null,
        CancellationToken cancellationToken = default
        )
    {

        ImageViewLoadOptions options = new(loader, sourceProvider);
        configure?.Invoke(options);

        if (options.PlaceholderImage != null)
            imageView.SetImageBitmap(options.PlaceholderImage);

        Pipeline<Bitmap> pipeline = options.Loader.Load(options.SourceProvider(imageView.Width, imageView.Height));

        foreach (IProcessTask processTask in options.ProcessTasks)
            pipeline.Process(processTask);

        if (options.CacheControl != null)
            pipeline.SetCacheControl(options.CacheControl);

        LoadResult<Bitmap> result = await pipeline.ExecuteAsync(cancellationToken);

        if (result.Image != null)
        {

            TimeSpan duration = result.Source switch
            {
                LoadSource.MemoryCache => options.MemoryCacheLoadAnimationDuration,
                LoadSource.DiskCache => options.DiskCacheLoadAnimationDuration,
                _ => options.OriginLoadAnimationDuration,
            };

            imageView.SetImageBitmap(result.Image);
            imageView.StartAnimation(new AlphaAnimation(0, 1) { Duration = (long)duration.TotalMilliseconds });

        }

        return result;

    }   // func: LoadImageAsync


}   // type: ImageViewExtensions
