/*
 * Marks a pipeline step that fills the image background with a colour. The pipeline does the fill
 * itself through its processor, and ProcessAsync throws if called.
 */
using WelbeBex.Graphics;


namespace WelbeBex.ImageLoader;


internal class FillBackgroundTask : IProcessTask
{

    public FillBackgroundTask(XColour colour)
    {
        this.Colour = colour;
    }

    internal XColour Colour { get; }

    public string CacheDescription => this.Colour.Name ?? "";

    public Task<PngDataStream> ProcessAsync(PngDataStream imageData, CancellationToken cancellationToken)
    {
        throw new NotSupportedException();
    }

}   // type: FillBackgroundTask
