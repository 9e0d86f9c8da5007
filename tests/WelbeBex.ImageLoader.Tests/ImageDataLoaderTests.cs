using System.Text.RegularExpressions;

using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;

using SkiaSharp;

using WelbeBex.Graphics;


namespace WelbeBex.ImageLoader.Tests;


public class ImageDataLoaderTests : IDisposable
{

    private readonly string cacheDirectory = Path.Combine(Path.GetTempPath(), "WelbeBex.ImageLoader.Tests", Guid.NewGuid().ToString("N"));
    private readonly byte[] png = TestSource.MakePng(4, 4);
    private readonly XColour red = new("Red", 255, 0, 0);


    public void Dispose()
    {
        if (Directory.Exists(this.cacheDirectory))
            Directory.Delete(this.cacheDirectory, true);
    }


    private ImageLoaderOptions NewOptions(bool memoryCache = true, bool diskCache = true)
    {
        return new ImageLoaderOptions
        {
            DiskCacheDirectory = this.cacheDirectory,
            MemoryCacheEnabled = memoryCache,
            DiskCacheEnabled = diskCache,
        };
    }


    private ImageDataLoader NewLoader(bool memoryCache = true, bool diskCache = true)
    {
        return new ImageDataLoader(NullLogger.Instance, this.NewOptions(memoryCache, diskCache));
    }


    private string CacheFile()
    {
        return Assert.Single(Directory.GetFiles(this.cacheDirectory));
    }


    [Fact]
    public async Task LoadReturnsTheSourcesBytesFromOrigin()
    {

        LoadResult<byte[]> result = await this.NewLoader().Load(new TestSource("a", this.png)).ExecuteAsync();

        Assert.Null(result.Error);
        Assert.Equal(LoadSource.Origin, result.Source);
        Assert.Equal(this.png, result.Image);

    }


    [Fact]
    public async Task StepsRunInTheOrderGiven()
    {

        ProbeTask probe = new();

        LoadResult<byte[]> result = await this.NewLoader()
            .Load(new TestSource("a", this.png))
            .Resize(new XResizeOptions(8, 8))
            .FillBackground(this.red)
            .Process(probe)
            .Resize(new XResizeOptions(3, 5))
            .ExecuteAsync();

        Assert.NotNull(probe.Seen);
        Assert.Equal((8, 8), (probe.Seen.Width, probe.Seen.Height));
        Assert.Equal(SKColors.Red, probe.Seen.GetPixel(0, 0));
        Assert.Equal(SKColors.Blue, probe.Seen.GetPixel(7, 0));

        using SKBitmap final = SKBitmap.Decode(result.Image);
        Assert.Equal((3, 5), (final.Width, final.Height));

    }


    [Fact]
    public async Task OtherStepsOrAnotherOrderAreAnotherCacheEntry()
    {

        ImageDataLoader loader = this.NewLoader();
        TestSource source = new("a", this.png);

        Assert.Equal(LoadSource.Origin, (await loader.Load(source).Resize(new(8, 8)).FillBackground(this.red).ExecuteAsync()).Source);
        Assert.Equal(LoadSource.MemoryCache, (await loader.Load(source).Resize(new(8, 8)).FillBackground(this.red).ExecuteAsync()).Source);
        Assert.Equal(LoadSource.Origin, (await loader.Load(source).FillBackground(this.red).Resize(new(8, 8)).ExecuteAsync()).Source);
        Assert.Equal(LoadSource.Origin, (await loader.Load(source).Resize(new(8, 8)).ExecuteAsync()).Source);
        Assert.Equal(3, source.Calls);

    }


    [Fact]
    public async Task SecondLoadComesFromMemory()
    {

        ImageDataLoader loader = this.NewLoader();
        TestSource source = new("a", this.png);

        await loader.Load(source).ExecuteAsync();
        LoadResult<byte[]> result = await loader.Load(source).ExecuteAsync();

        Assert.Equal(LoadSource.MemoryCache, result.Source);
        Assert.Equal(this.png, result.Image);
        Assert.Equal(1, source.Calls);

    }


    [Fact]
    public async Task MemoryCacheDropsTheLeastRecentlyUsedAndTheExpired()
    {

        ImageLoaderOptions options = this.NewOptions(diskCache: false);
        options.MemoryCacheMaxSize = 2 * this.png.Length;
        ImageDataLoader loader = new(NullLogger.Instance, options);
        TestSource a = new("a", this.png), b = new("b", this.png), c = new("c", this.png);

        await loader.Load(a).ExecuteAsync();
        await loader.Load(b).ExecuteAsync();
        await loader.Load(a).ExecuteAsync();
        await loader.Load(c).ExecuteAsync();

        Assert.Equal(LoadSource.MemoryCache, (await loader.Load(a).ExecuteAsync()).Source);
        Assert.Equal(LoadSource.Origin, (await loader.Load(b).ExecuteAsync()).Source);

        TestSource expired = new("expired", this.png);
        CacheControl past = new() { Expires = DateTimeOffset.UtcNow.AddMinutes(-1) };
        await loader.Load(expired).SetCacheControl(past).ExecuteAsync();

        Assert.Equal(LoadSource.Origin, (await loader.Load(expired).SetCacheControl(past).ExecuteAsync()).Source);
        Assert.Equal(2, expired.Calls);

    }


    [Fact]
    public async Task NewLoaderOnTheSameDirectoryLoadsFromDisk()
    {

        TestSource source = new("a", this.png);

        await this.NewLoader().Load(source).ExecuteAsync();

        Match name = Regex.Match(Path.GetFileName(this.CacheFile()), "^[0-9a-f]{32}-EXP=([0-9]+)$");
        Assert.True(name.Success);
        Assert.Equal(source.Expires?.ToUnixTimeSeconds().ToString(), name.Groups[1].Value);

        ImageDataLoader loader = new(NullLogger<ImageDataLoader>.Instance, Options.Create(this.NewOptions()));
        LoadResult<byte[]> result = await loader.Load(source).ExecuteAsync();

        Assert.Equal(LoadSource.DiskCache, result.Source);
        Assert.Equal(this.png, result.Image);
        Assert.Equal(1, source.Calls);

        // A source that gives no expiry is cached all the same.
        TestSource noExpiry = new("b", this.png) { Expires = null };
        Assert.Equal(this.png, (await loader.Load(noExpiry).ExecuteAsync()).Image);
        Assert.Equal(LoadSource.MemoryCache, (await loader.Load(noExpiry).ExecuteAsync()).Source);
        Assert.Equal(LoadSource.DiskCache, (await this.NewLoader().Load(noExpiry).ExecuteAsync()).Source);

    }


    [Fact]
    public async Task SetCacheControlNamesTheDiskFile()
    {

        DateTimeOffset expires = DateTimeOffset.UtcNow.AddDays(3);

        await this.NewLoader().Load(new TestSource("a", this.png)).SetCacheControl(new() { Expires = expires }).ExecuteAsync();

        Assert.EndsWith($"-EXP={expires.ToUnixTimeSeconds()}", this.CacheFile());

    }


    [Fact]
    public async Task DiskCacheReadsExpiryFromTheNameAndPurgesBadFiles()
    {

        ImageDataLoader loader = this.NewLoader(memoryCache: false);
        TestSource source = new("a", this.png);

        await loader.Load(source).ExecuteAsync();
        string key = Path.GetFileName(this.CacheFile())[..32];

        // A name without an expiry counts as valid.
        File.Move(this.CacheFile(), Path.Combine(this.cacheDirectory, key));
        Assert.Equal(LoadSource.DiskCache, (await loader.Load(source).ExecuteAsync()).Source);

        string expired = Path.Combine(this.cacheDirectory, key + "-EXP=1");
        File.Move(this.CacheFile(), expired);
        Assert.Equal(LoadSource.Origin, (await loader.Load(source).ExecuteAsync()).Source);
        Assert.NotEqual(expired, this.CacheFile());

        File.WriteAllBytes(this.CacheFile(), []);
        Assert.Equal(LoadSource.Origin, (await loader.Load(source).ExecuteAsync()).Source);
        Assert.Equal(this.png, File.ReadAllBytes(this.CacheFile()));

        // Only a loader that decodes can tell that the data is no image.
        File.WriteAllBytes(this.CacheFile(), [1, 2, 3]);
        ImageLoader bitmapLoader = new(NullLogger.Instance, this.NewOptions(memoryCache: false));
        LoadResult<Android.Graphics.Bitmap> result = await bitmapLoader.Load(source).ExecuteAsync();

        Assert.Equal(LoadSource.Origin, result.Source);
        Assert.Equal(4, result.Image?.Width);
        Assert.Equal(this.png, File.ReadAllBytes(this.CacheFile()));
        Assert.Equal(4, source.Calls);

        // Of two files for one key the newest stays, whichever one the directory lists first.
        File.Copy(this.CacheFile(), Path.Combine(this.cacheDirectory, key + "-EXP=99999999999"));
        FileInfo[] listed = new DirectoryInfo(this.cacheDirectory).GetFiles();
        File.SetCreationTimeUtc(listed[0].FullName, DateTime.UtcNow.AddHours(-1));
        Assert.Equal(LoadSource.DiskCache, (await loader.Load(source).ExecuteAsync()).Source);
        SpinWait.SpinUntil(() => Directory.GetFiles(this.cacheDirectory).Length == 1, 5000);
        Assert.Equal(listed[1].FullName, this.CacheFile());

    }


    [Fact]
    public async Task ConcurrentLoadsOfOneKeyShareOneSourceCall()
    {

        ImageDataLoader loader = this.NewLoader();
        TaskCompletionSource gate = new();
        TestSource source = new("a", this.png) { Gate = gate.Task };

        Task<LoadResult<byte[]>> first = loader.Load(source).ExecuteAsync();
        Task<LoadResult<byte[]>> second = loader.Load(source).ExecuteAsync();
        gate.SetResult();

        Assert.Equal(LoadSource.Origin, (await first).Source);
        Assert.Equal(LoadSource.Origin, (await second).Source);
        Assert.Equal(1, source.Calls);

        // A load shared with a caller that cancels runs again for the caller that did not.
        CancellationTokenSource cancel = new();
        TaskCompletionSource otherGate = new();
        TestSource other = new("b", this.png) { Gate = otherGate.Task };
        Task<LoadResult<byte[]>> cancelled = loader.Load(other).ExecuteAsync(cancel.Token);
        Task<LoadResult<byte[]>> waiting = loader.Load(other).ExecuteAsync();
        cancel.Cancel();
        otherGate.SetResult();

        Assert.True((await cancelled).Cancelled);
        Assert.Equal(LoadSource.Origin, (await waiting).Source);

    }


    [Fact]
    public async Task FailuresAndCancellationComeBackInTheResult()
    {

        ImageDataLoader loader = this.NewLoader();

        LoadResult<byte[]> failed = await loader.Load(new TestSource("throws", null)).ExecuteAsync();
        Assert.IsType<IOException>(failed.Error);
        Assert.Null(failed.Image);

        LoadResult<byte[]> empty = await loader.Load(new TestSource("empty", [])).ExecuteAsync();
        Assert.IsType<InvalidDataException>(empty.Error);
        Assert.Equal("Stream contained no data.", empty.Error.Message);

        LoadResult<byte[]> cancelled = await loader.Load(new TestSource("a", this.png)).ExecuteAsync(new CancellationToken(true));
        Assert.True(cancelled.Cancelled);
        Assert.Null(cancelled.Image);

    }


}   // type: ImageDataLoaderTests
