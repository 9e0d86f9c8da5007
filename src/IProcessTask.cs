/*
 * Declares an asynchronous, cancellable step that turns one PngDataStream into another, exposing a
 * CacheDescription string.
 */
using System.Threading.Tasks;
using System.Threading;

namespace WelbeBex.ImageLoader
{
    public interface IProcessTask
    {
        string CacheDescription { get; }

        Task<PngDataStream> ProcessAsync(PngDataStream imageData, CancellationToken cancellationToken);
    }
}
