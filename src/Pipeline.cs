/*
 * Builds and runs one image load. Callers chain Process, Resize, FillBackground and
 * SetCacheControl, then call ExecuteAsync, which hashes the source description plus each task's
 * type and description into an MD5 cache key. Loads for the same key share one task through the
 * loader's RunningTasks dictionary. A load tries the memory cache, then the newest disk cache file
 * for the key, then the source, runs the tasks in order over PNG streams, and stores the result in
 * whichever caches are enabled. The disk file name carries the key and the serialised expiry, so
 * expiry survives between runs.
 */
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.Logging;
using WelbeBex.Graphics;


namespace WelbeBex.ImageLoader;


public class Pipeline<TImage>
    where TImage : class
{

    internal Pipeline(ILogger logger, ImageLoader<TImage> loader, IImageSource imageSource)
    {

        this.Log = logger;
        this.loader = loader;
        this.imageSource = imageSource;

    }


    internal ILogger Log { get; }


    private readonly ImageLoader<TImage> loader;
    private readonly IImageSource imageSource;
    /// <summary>
    /// Assigned by ExecuteAsync from the hash before any cache lookup; ResolveDiskCacheFileName and
    /// the outcome helpers read it, so they must not run earlier.
    /// </summary>
    private string cacheKey;
    /// <summary>
    /// When set, this replaces the cache control taken from the disk file name or from the source
    /// for everything cached by this load.
    /// </summary>
    private CacheControl customCacheControl;


    /// <summary>
    /// Applied in insertion order, and that order is part of the cache key, so Resize then
    /// FillBackground is cached separately from the reverse.
    /// </summary>
    private readonly List<IProcessTask> processTasks = new();


    /// <summary>
    /// Progress messages use the level set in the loader options. Warnings and errors elsewhere use
    /// fixed levels.
    /// </summary>
    private void LogMessage(string message)
    {

        this.Log.Log
            (
                this.loader.Options.LogLevel,
                message
            );

    }


    /// <summary>
    /// Tasks other than ResizeTask and FillBackgroundTask run through their own ProcessAsync.
    /// </summary>
    public Pipeline<TImage> Process(IProcessTask task)
    {
        this.processTasks.Add(task);
        return this;
    }


    public Pipeline<TImage> SetCacheControl(CacheControl cacheControl)
    {
        this.customCacheControl = cacheControl;
        return this;
    }


    public Pipeline<TImage> Resize(XResizeOptions resizeOptions)
    {
        this.processTasks.Add(new ResizeTask(resizeOptions));
        return this;
    }


    public Pipeline<TImage> FillBackground(XColour colour)
    {
        this.processTasks.Add(new FillBackgroundTask(colour));
        return this;
    }


    public async Task<LoadResult<TImage>> ExecuteAsync(CancellationToken cancellationToken = default)
    {

        // A fresh GUID per call opens a log scope, so messages from concurrent loads can be told
        // apart.
        string transactionId = Guid.NewGuid().ToString();
        using IDisposable? logScope = this.Log.BeginScope(transactionId);

        this.LogMessage($"Starting image load at {DateTimeOffset.Now}...");

        Stopwatch stopwatch = new();
        stopwatch.Start();

        // With source description S and one ResizeTask described as R, the key string is "Source =
        // S ➔ ResizeTask = R". The type name keeps two task kinds with equal descriptions apart.
        StringBuilder cacheKeyStringBuilder = new("Source = " + this.imageSource.CacheDescription);
        foreach (IProcessTask processTask in this.processTasks)
            cacheKeyStringBuilder.Append($" ➔ {processTask.GetType().Name} = {processTask.CacheDescription}");

        string cacheKeyString = cacheKeyStringBuilder.ToString();

        this.LogMessage("Cache key string = \"" + cacheKeyString + "\"");

        using MD5 md5 = MD5.Create();
        // The 16-byte digest becomes 32 lowercase hex characters; AddToDiskCacheAsync relies on
        // that length when it cuts a file name at 32.
        this.cacheKey = string.Join(
            "",
            md5
                .ComputeHash(Encoding.UTF8.GetBytes(cacheKeyString))
                .Select(c => c.ToString("x2"))
            );

        // Assigned only when the disk cache is checked. It stays null when the disk cache is
        // disabled, and AddToDiskCacheAsync then returns without using it.
        string? cacheFile = null;

        this.LogMessage("Cache key MD5 = " + this.cacheKey);

        Task<LoadResult<TImage>> loadTask;

        if (this.loader.RunningTasks.TryGetValue(this.cacheKey, out loadTask))
        {

            this.LogMessage("There's a task already running for this source. Awaiting that.");

            await loadTask;

            // A shared task that completed returns its result directly; one that was cancelled for
            // its first caller is started again for this one.
            if (loadTask.Status == TaskStatus.RanToCompletion && !loadTask.Result.Cancelled)
                return loadTask.Result;
            else
            {
                this.LogMessage("Re-used task for this source was cancelled, so creating a new one.");
                loadTask = Task.Run(RealLoadAsync);
                this.loader.RunningTasks.TryAdd(this.cacheKey, loadTask);
            }

        }
        else
        {
            loadTask = Task.Run(RealLoadAsync);
            this.loader.RunningTasks.TryAdd(this.cacheKey, loadTask);
        }

        // The task is awaited here instead of returned, so its RunningTasks entry can be removed
        // afterwards.
        LoadResult<TImage> rv = await loadTask;

        // A load that ends before TryAdd above leaves its finished task registered; it is dropped
        // here, unless another load has taken the key since.
        this.loader.RunningTasks.TryRemove(new KeyValuePair<string, Task<LoadResult<TImage>>>(this.cacheKey, loadTask));

        return rv;


        // Each outcome helper removes whatever task is registered under the key, logs the elapsed
        // time and builds the LoadResult; this one sets only Image and Source.
        LoadResult<TImage> LoadSucceeded(TImage image, LoadSource source)
        {
            this.loader.RunningTasks.TryRemove(this.cacheKey, out _);
            this.LogMessage($"Load successful. Elapsed: {stopwatch.ElapsedMilliseconds}ms");

            return new LoadResult<TImage> { Image = image, Source = source };
        }


        LoadResult<TImage> LoadCancelled()
        {
            this.loader.RunningTasks.TryRemove(this.cacheKey, out _);
            this.LogMessage($"Load cancelled. Elapsed: {stopwatch.ElapsedMilliseconds}ms");

            return new LoadResult<TImage> { Cancelled = true };
        }


        // The exception is logged at Error level regardless of the configured level, and is
        // returned in the result, not rethrown.
        LoadResult<TImage> LoadFailed(Exception ex)
        {
            this.loader.RunningTasks.TryRemove(this.cacheKey, out _);
            this.Log.LogError(ex, $"Load failed: '{ex.Message}'. Elapsed: {stopwatch.ElapsedMilliseconds}ms");

            return new LoadResult<TImage> { Error = ex };
        }


        // Runs on the thread pool and captures cancellationToken, stopwatch and cacheFile from
        // ExecuteAsync, so a shared task follows the token of the caller that started it.
        async Task<LoadResult<TImage>> RealLoadAsync()
        {

            if (loader.Options.MemoryCacheEnabled)
            {

                this.LogMessage("Checking memory cache...");

                MemoryCacheItem<TImage>? item = this.loader.MemoryCache.Get(this.cacheKey);

                if (item != null)
                {

                    this.LogMessage("Found in the memory cache.");

                    // An expired memory entry is removed here so the disk cache or the source
                    // supplies a fresh copy; an entry without an expiry stays valid.
                    if (item.CacheControl?.IsValid() ?? true)
                        return LoadSucceeded(item.Image, LoadSource.MemoryCache);

                    this.LogMessage("Memory-cached cache control indicates it's invalid. Purging it.");
                    this.loader.MemoryCache.Remove(this.cacheKey);

                }
                else
                    this.LogMessage("Not found in the memory cache.");

            }


            if (this.loader.Options.DiskCacheEnabled)
            {

                this.LogMessage("Checking disk cache...");
                // Resolving the name also schedules deletion of older files for the key. With no
                // match it returns the bare key path, which this code never writes, so the load
                // falls through to the source.
                cacheFile = this.ResolveDiskCacheFileName();

                if (cacheFile != null && File.Exists(cacheFile))
                {

                    using (FileStream cacheStream = File.OpenRead(cacheFile))
                    {

                        // A zero-length file is deleted and the load continues to the source
                        // unless cancellation was requested.
                        if (cacheStream.Length == 0)
                        {
                            this.Log.LogWarning("Disk cache file exists but is empty. Purging it.");
                            // The stream is closed before File.Delete so no open handle remains on
                            // the file; the later using disposal repeats a harmless Dispose.
                            cacheStream.Dispose();

                            File.Delete(cacheFile);

                            if (cancellationToken.IsCancellationRequested)
                                return LoadCancelled();
                        }
                        else
                        {

                            this.LogMessage($"Found in the disk cache at '{cacheFile}'.");
                            CacheControl? diskCacheControl = this.ParseCacheControlFromFileName(cacheFile);

                            // A past expiry sends the file to deletion and the load falls through
                            // to the source.
                            if (diskCacheControl != null && diskCacheControl.IsValid())
                            {

                                try
                                {

                                    // The image is built straight from the open file stream. The
                                    // memory cache gets the pipeline's override if one is set,
                                    // otherwise the expiry read from the file name.
                                    TImage image = await this.loader.CreateImageAsync(cacheStream, cancellationToken);

                                    if (cancellationToken.IsCancellationRequested)
                                        return LoadCancelled();

                                    this.AddToMemoryCache(
                                        stopwatch, 
                                        this.cacheKey, 
                                        image, 
                                        this.customCacheControl ?? diskCacheControl
                                        );

                                    return LoadSucceeded(image, LoadSource.DiskCache);

                                }
                                catch (Exception ex)
                                {
                                    // A file that fails to decode is deleted and the load falls
                                    // through to the source, so the exception never reaches the
                                    // caller.
                                    this.Log.LogWarning(ex, "Disk cache file failed to load as an image. Purging it. Check exception for more information.");
                                    cacheStream.Dispose();
                                    File.Delete(cacheFile);

                                    if (cancellationToken.IsCancellationRequested)
                                        return LoadCancelled();
                                }

                            }
                            else
                            {
                                this.LogMessage("Disk-cached file cache control indicates it's invalid. Purging it.");
                                // A failed delete is only logged. The stale file is then rejected
                                // again on later loads until a newer file for the key lets
                                // ResolveDiskCacheFileName purge it.
                                try { File.Delete(cacheFile); } catch (Exception ex) { this.Log.LogWarning(ex, "Failed to remove disk-cached file."); }
                                diskCacheControl = null;
                            }

                        }

                    }

                }
                else
                    this.LogMessage("Not found in the disk cache.");

            }


            this.LogMessage("Loading image from source...");

            PngDataStream? imageStream = null;
            CacheControl? cacheControl = null;

            try
            {

                // A cancellation exception from the source becomes LoadCancelled. Any other
                // exception, including the one raised for an empty stream, becomes LoadFailed.
                ImageDataResult imageDataResult = await this.imageSource.GetImageDataAsync(cancellationToken);

                if (cancellationToken.IsCancellationRequested)
                    return LoadCancelled();

                imageStream = imageDataResult.ImageStream;

                if (imageStream.Length == 0)
                    throw new InvalidDataException("Stream contained no data.");

                cacheControl = this.customCacheControl ?? imageDataResult.CacheControl;

            }
            catch (OperationCanceledException)
            {
                imageStream?.Dispose();
                return LoadCancelled();
            }
            catch (Exception ex)
            {
                imageStream?.Dispose();
                return LoadFailed(ex);
            }

            this.LogMessage($"Loaded image from source. Elapsed: {stopwatch.ElapsedMilliseconds}ms");


            // Each task reads the previous task's output. ResizeTask and FillBackgroundTask go
            // through the loader's Processor; any other task goes through its own ProcessAsync.
            foreach (IProcessTask processTask in this.processTasks)
            {

                string taskName = processTask.GetType().Name;
                PngDataStream? outputStream = null;

                try
                {

                    this.LogMessage($"Processing via {taskName}...");

                    outputStream = processTask switch
                    {

                        ResizeTask resizeTask =>
                            await ProcessStreamUsingLibraryAsync(
                                imageStream,
                                bitmap => this.loader.Processor.ResizeAsync(bitmap, resizeTask.ResizeOptions)
                                ),

                        FillBackgroundTask fillBackgroundTask =>
                            await ProcessStreamUsingLibraryAsync(
                                imageStream,
                                bitmap => this.loader.Processor.FillBackgroundAsync(bitmap, fillBackgroundTask.Colour)
                                ),

                        _ =>
                            await processTask.ProcessAsync(imageStream, cancellationToken)

                    };

                    if (cancellationToken.IsCancellationRequested)
                    {
                        imageStream?.Dispose();
                        outputStream?.Dispose();

                        return LoadCancelled();
                    }

                }
                catch (Exception ex)
                {
                    return LoadFailed(ex);
                }
                finally
                {
                    // The input is disposed unless the task returned that same stream object,
                    // which then continues as the next input. The input is also disposed when the
                    // task throws.
                    if (outputStream != imageStream)
                        imageStream?.Dispose();
                }

                imageStream = outputStream;
                // Rewound so the next task, or CreateImageAsync after the loop, reads from the
                // start.
                imageStream.Position = 0;

                this.LogMessage($"Processed via {taskName}. Elapsed: {stopwatch.ElapsedMilliseconds}ms");

            }


            this.LogMessage($"Loaded and processed from source. Elapsed: {stopwatch.ElapsedMilliseconds}ms");

            try
            {

                // The final stream feeds the image, then the memory cache, then the disk cache.
                // AddToDiskCacheAsync rewinds it first because CreateImageAsync may have read to
                // the end, and the finally disposes it on every path.
                TImage image = await this.loader.CreateImageAsync(imageStream, cancellationToken);

                if (cancellationToken.IsCancellationRequested)
                    return LoadCancelled();

                this.AddToMemoryCache(stopwatch, this.cacheKey, image, cacheControl);

                await this.AddToDiskCacheAsync(stopwatch, cacheFile, imageStream, cacheControl, cancellationToken);

                if (cancellationToken.IsCancellationRequested)
                    return LoadCancelled();

                return LoadSucceeded(image, LoadSource.Origin);

            }
            catch (Exception ex)
            {
                return LoadFailed(ex);
            }
            finally
            {
                imageStream.Dispose();
            }


            // Decodes the PNG into an XBitmap, applies the operation, and encodes the result to a
            // new MemoryStream rewound to zero. Each library task therefore costs one decode and
            // one encode.
            async Task<PngDataStream> ProcessStreamUsingLibraryAsync(PngDataStream inputStream, Func<XBitmap, Task<XBitmap>> asyncTaskFunc)
            {

                XBitmap bitmap = await this.loader.Processor.LoadFromStreamAsync(inputStream);
                bitmap = await asyncTaskFunc(bitmap);

                MemoryStream outputStream = new();
                await this.loader.Processor.SaveAsPngAsync(bitmap, outputStream);

                outputStream.Position = 0;

                return new PngDataStream(outputStream);

            }

        }   // func: RealLoadAsync


    }   // func: ExecuteAsync
    


    /// <summary>
    /// Collects files whose names start with the key, keeps the newest by creation time and purges
    /// the rest. For example, with key-EXP=A created earlier and key-EXP=B later, key-EXP=B is
    /// returned and key-EXP=A is queued for deletion.
    /// </summary>
    private string ResolveDiskCacheFileName()
    {

        DirectoryInfo dir = new(this.loader.GetResolvedDiskCacheDirectory());

        List<FileInfo> matches = new();

        foreach (FileInfo file in dir.EnumerateFiles())
        {
            if (file.Name.StartsWith(this.cacheKey))
                matches.Add(file);
        }

        FileInfo? newestFile = matches
            .OrderByDescending(i => i.CreationTimeUtc)
            .FirstOrDefault();

        PurgeOldCachedFiles(
            matches
                .Where(i => i != newestFile)
            );

        return
            newestFile?.FullName
            ??
            Path.Combine
                (
                    dir.FullName,
                    this.cacheKey
                );

    }   // func: ResolveDiskCacheFileName


    private void PurgeOldCachedFiles(IEnumerable<FileInfo> files)
    {

        // The deletion runs on a thread-pool task that is not awaited, so the load does not wait
        // for it, and failures are only logged.
        Task.Run(() =>
        {

            foreach (FileInfo file in files)
            {
                try
                {
                    File.Delete(file.FullName);
                }
                catch (Exception ex)
                {
                    this.Log.LogWarning(ex, "Failed to delete old disk-cached file.");
                }
            }

        });

    }   // func: PurgeOldCachedFiles


    /// <summary>
    /// For a name "key-EXP=N", splitting on '-' gives key and EXP=N, and N is read as Unix seconds.
    /// A name with nothing after the dash, such as "key-", yields one part and gets a seven-day
    /// expiry from now.
    /// </summary>
    private CacheControl? ParseCacheControlFromFileName(string filename)
    {
        string[] split = Path.GetFileName(filename).Split('-', StringSplitOptions.RemoveEmptyEntries);
        return
            split.Length > 1
            ? CacheControl.Deserialise(split[1])
            : new CacheControl { Expires = DateTimeOffset.Now.AddDays(7) };
    }


    /// <summary>
    /// Does nothing when the memory cache is disabled. A null cacheControl stores an entry that
    /// RealLoadAsync treats as never expiring.
    /// </summary>
    private void AddToMemoryCache(Stopwatch stopwatch, string cacheKey, TImage image, CacheControl? cacheControl)
    {

        if (this.loader.Options.MemoryCacheEnabled)
        {
            this.loader.MemoryCache.Put(cacheKey, new MemoryCacheItem<TImage>(image, cacheControl));
            this.LogMessage($"Added {this.loader.GetByteSize(image)} bytes to memory cache. Elapsed: {stopwatch.ElapsedMilliseconds}ms");
        }

    }


    /// <summary>
    /// Writes the data to a temp file, then moves it into cacheFile's directory under the
    /// key-plus-expiry name. cacheFile may be an existing file's full name with an old expiry
    /// suffix, so only its directory and its first 32 characters are reused.
    /// </summary>
    private async Task AddToDiskCacheAsync(Stopwatch stopwatch, string? cacheFile, PngDataStream data, CacheControl? cacheControl, CancellationToken cancellationToken)
    {

        if (this.loader.Options.DiskCacheEnabled)
        {

            this.LogMessage("Adding to disk cache...");

            string tempFile = Path.GetTempFileName();
            int bytesWritten = 0;

            // Rewound because the stream was already read to build the image.
            data.Position = 0;

            try
            {

                using (FileStream tempWriteStream = File.OpenWrite(tempFile))
                {
                    await data.CopyToAsync(tempWriteStream, 4096, cancellationToken);
                    // Read before the stream closes, for the log line only.
                    bytesWritten = (int)tempWriteStream.Length;
                }

                // The first 32 characters of the target name are the hex key; the serialised expiry
                // is appended after a dash, and without a cache control the name ends at the dash,
                // which reads back as the seven-day default.
                string newFile = Path.Combine(
                    Path.GetDirectoryName(cacheFile),
                    Path.GetFileName(cacheFile).Substring(0, 32) + "-" + cacheControl?.Serialise()
                    );

                File.Move(tempFile, newFile);

            }
            finally
            {
                // After a move this finds nothing; after a cancelled copy or a failed move it
                // removes the temp file.
                File.Delete(tempFile);
            }

            this.LogMessage($"Added {bytesWritten} bytes to disk cache. Elapsed: {stopwatch.ElapsedMilliseconds}ms");

            // Rewound again so the stream is left at the start for any later reader.
            data.Position = 0;

        }

    }   // func: AddToDiskCacheAsync


}   // type: Pipeline<TImage>
