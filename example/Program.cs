// Loads an image file, resizes it, fills its transparent parts with white and writes it as PNG,
// then loads it into a stand-in Android ImageView:
// dotnet run --project example -- <input image> <output.png> <width> <height>
using Android.Graphics;
using Android.Widget;

using Microsoft.Extensions.Logging;

using WelbeBex.Graphics;
using WelbeBex.ImageLoader;


string input = Path.GetFullPath(args[0]);
string output = args[1];
int width = int.Parse(args[2]);
int height = int.Parse(args[3]);

using ILoggerFactory loggerFactory = LoggerFactory.Create(builder => builder.AddSimpleConsole());
ImageDataLoader loader = new(
    loggerFactory.CreateLogger("Example"),
    new ImageLoaderOptions { LogLevel = LogLevel.Information }
    );
byte[] image = [];

for (int i = 0; i < 2; i++)
{

    LoadResult<byte[]> result = await loader
        .Load(new FileImageSource(input))
        .Resize(new XResizeOptions(width, height))
        .FillBackground(new XColour("White", 255, 255, 255))
        .ExecuteAsync();

    if (result.Image == null)
    {
        Console.WriteLine($"Load failed: {result.Error?.Message}");
        return 1;
    }

    Console.WriteLine($"Source = {result.Source}, {result.Image.Length} bytes");
    image = result.Image;

}

await File.WriteAllBytesAsync(output, image);

Console.WriteLine($"Wrote {new FileInfo(output).Length} bytes to {output}");

// The same input in a stand-in Android ImageView of the asked size, through the Android loader;
// its pipeline messages stay at Debug, below what the console shows.
ImageView view = new() { Width = width, Height = height };
ImageLoader viewLoader = new(loggerFactory.CreateLogger("Example.ImageView"), new ImageLoaderOptions());
LoadResult<Bitmap> viewResult = await view.LoadImageAsync(viewLoader, (viewWidth, viewHeight) => new FileImageSource(input));

Console.WriteLine(
    $"ImageView shows a {view.ImageBitmap?.Width}x{view.ImageBitmap?.Height} bitmap from {viewResult.Source}, "
    + $"fading in over {view.Animation?.Duration} ms"
    );

return 0;


/// <summary>
/// The caller's part: the file's bytes, cached for a day.
/// </summary>
internal class FileImageSource : IImageSource
{

    public FileImageSource(string path)
    {
        this.path = path;
    }


    private readonly string path;


    public string CacheDescription => this.path;


    public Task<ImageDataResult> GetImageDataAsync(CancellationToken cancellationToken)
    {

        ImageDataResult result = new(
            new PngDataStream(File.OpenRead(this.path)),
            new CacheControl { Expires = DateTimeOffset.UtcNow.AddDays(1) }
            );

        return Task.FromResult(result);

    }

}   // type: FileImageSource
