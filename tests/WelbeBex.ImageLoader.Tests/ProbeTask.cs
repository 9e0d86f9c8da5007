using SkiaSharp;


namespace WelbeBex.ImageLoader.Tests;


/// <summary>
/// A caller's own step that decodes what it is given, keeps it for the test and passes the data on.
/// </summary>
internal class ProbeTask : IProcessTask
{

    public SKBitmap? Seen { get; private set; }

    public string CacheDescription => "probe";

    public Task<PngDataStream> ProcessAsync(PngDataStream imageData, CancellationToken cancellationToken)
    {
        this.Seen = SKBitmap.Decode(new SKManagedStream(imageData));
        return Task.FromResult(imageData);
    }

}   // type: ProbeTask
