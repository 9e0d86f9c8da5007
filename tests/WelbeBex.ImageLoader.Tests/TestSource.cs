using SkiaSharp;


namespace WelbeBex.ImageLoader.Tests;


/// <summary>
/// A caller's image source over bytes in memory that counts its calls; with no bytes it throws,
/// and with no expiry it gives no cache control.
/// </summary>
internal class TestSource : IImageSource
{

    public TestSource(string cacheDescription, byte[]? data)
    {
        this.CacheDescription = cacheDescription;
        this.data = data;
    }


    private readonly byte[]? data;
    private int calls;


    public string CacheDescription { get; }
    public int Calls => this.calls;
    public Task Gate { get; set; } = Task.CompletedTask;
    public DateTimeOffset? Expires { get; set; } = DateTimeOffset.UtcNow.AddDays(1);


    public async Task<ImageDataResult> GetImageDataAsync(CancellationToken cancellationToken)
    {

        Interlocked.Increment(ref this.calls);
        await this.Gate;

        byte[] bytes = this.data ?? throw new IOException("The source failed.");

        return new ImageDataResult(
            new PngDataStream(new MemoryStream(bytes)),
            this.Expires is DateTimeOffset expires ? new CacheControl { Expires = expires } : null!
            );

    }


    /// <summary>
    /// A PNG whose left half is transparent and whose right half is opaque blue.
    /// </summary>
    public static byte[] MakePng(int width, int height)
    {

        using SKBitmap bitmap = new(width, height);

        for (int x = 0; x < width; x++)
            for (int y = 0; y < height; y++)
                bitmap.SetPixel(x, y, x < width / 2 ? SKColors.Transparent : SKColors.Blue);

        return bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray();

    }

}   // type: TestSource
