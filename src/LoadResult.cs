namespace WelbeBex.ImageLoader;


/// <summary>
/// The outcome of one load: the image and where it came from, or that it was cancelled, or the
/// error that stopped it.
/// </summary>
public class LoadResult<TImage>
    where TImage : class
{

    public TImage? Image { get; init; }
    public LoadSource Source { get; init; }
    public bool Cancelled { get; init; }
    public Exception? Error { get; init; }

}   // type: LoadResult<TImage>
