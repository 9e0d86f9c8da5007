/*
 * Declares an asynchronous, cancellable producer of image data, exposing a CacheDescription string
 * alongside it.
 */
using System.Threading.Tasks;
using System.Threading;

namespace WelbeBex.ImageLoader
{
    public interface IImageSource
    {
        string CacheDescription { get; }

        Task<ImageDataResult> GetImageDataAsync(CancellationToken cancellationToken);
    }
}
