/*
 * Delegate that yields an IImageSource for a given width and height.
 */
namespace WelbeBex.ImageLoader
{
    public delegate IImageSource ImageSourceProvider(int width, int height);
}
