/*
 * Delegate that maps an image of any type TImage to an int size.
 */
namespace WelbeBex.ImageLoader
{
    public delegate int ImageByteSizeFunction<TImage>(TImage image);
}
