using WelbeBex.Graphics;


namespace WelbeBex.ImageLoader;


/// <summary>
/// Resize task; the pipeline runs it through the bitmap processor, so its own ProcessAsync is never
/// called from there.
/// </summary>
internal class ResizeTask : IProcessTask
{

    public ResizeTask(XResizeOptions resizeOptions)
    {
        this.ResizeOptions = resizeOptions;
    }

    internal XResizeOptions ResizeOptions { get; }

    public string CacheDescription => $"{this.ResizeOptions.Width}x{this.ResizeOptions.Height}";

    public Task<PngDataStream> ProcessAsync(PngDataStream imageData, CancellationToken cancellationToken)
    {
        throw new NotSupportedException();
    }

}   // type: ResizeTask
