using Android.Graphics;
using Android.Views.Animations;
using Android.Widget;

using Microsoft.Extensions.Logging.Abstractions;


namespace WelbeBex.ImageLoader.Tests;


public class ImageViewExtensionsTests
{

    [Fact]
    public async Task LoadImageAsyncShowsThePlaceholderThenFadesInTheImage()
    {

        ImageLoader loader = new(NullLogger.Instance, new ImageLoaderOptions { DiskCacheEnabled = false });
        ImageView view = new() { Width = 30, Height = 20 };
        Bitmap placeholder = new(1, 1);
        TaskCompletionSource gate = new();
        TestSource source = new("a", TestSource.MakePng(4, 6)) { Gate = gate.Task };
        ProbeTask probe = new();
        (int, int)? askedSize = null;

        ImageSourceProvider provider = (width, height) =>
        {
            askedSize = (width, height);
            return source;
        };

        Task<LoadResult<Bitmap>> load = view.LoadImageAsync(loader, provider, options =>
        {
            options.PlaceholderImage = placeholder;
            options.AddProcessTask(probe);
        });

        Assert.Same(placeholder, view.ImageBitmap);
        Assert.Equal((30, 20), askedSize);

        gate.SetResult();
        Assert.Equal(LoadSource.Origin, (await load).Source);
        Assert.Equal((4, 6), (view.ImageBitmap?.Width, view.ImageBitmap?.Height));
        Assert.NotNull(probe.Seen);
        Assert.Equal(250, Assert.IsType<AlphaAnimation>(view.Animation).Duration);

        await view.LoadImageAsync(loader, provider, options => options.AddProcessTask(probe));
        Assert.Equal(0, view.Animation.Duration);

        LoadResult<Bitmap> failed = await view.LoadImageAsync(
            loader,
            (width, height) => new TestSource("throws", null),
            options => options.PlaceholderImage = placeholder
            );

        Assert.NotNull(failed.Error);
        Assert.Same(placeholder, view.ImageBitmap);

    }

}   // type: ImageViewExtensionsTests
