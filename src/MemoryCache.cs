namespace WelbeBex.ImageLoader;


/// <summary>
/// Images by cache key, bounded by their total byte size: once it passes the maximum, the least
/// recently used entries leave first. Loads run on the thread pool, so every call locks.
/// </summary>
internal class MemoryCache<TImage>
    where TImage : class
{

    public MemoryCache(long maxSize, ImageByteSizeFunction<TImage> byteSizeFunction)
    {
        this.maxSize = maxSize;
        this.byteSizeFunction = byteSizeFunction;
    }


    private readonly long maxSize;
    private readonly ImageByteSizeFunction<TImage> byteSizeFunction;
    private readonly object sync = new();

    /// <summary>
    /// Most recently used first.
    /// </summary>
    private readonly LinkedList<(string Key, MemoryCacheItem<TImage> Item, int Size)> entries = new();
    private readonly Dictionary<string, LinkedListNode<(string Key, MemoryCacheItem<TImage> Item, int Size)>> nodes = new();
    private long totalSize;


    public MemoryCacheItem<TImage>? Get(string key)
    {

        lock (this.sync)
        {

            if (!this.nodes.TryGetValue(key, out var node))
                return null;

            this.entries.Remove(node);
            this.entries.AddFirst(node);

            return node.Value.Item;

        }

    }


    public void Put(string key, MemoryCacheItem<TImage> item)
    {

        lock (this.sync)
        {

            this.Remove(key);

            int size = this.byteSizeFunction(item.Image);
            this.nodes[key] = this.entries.AddFirst((key, item, size));
            this.totalSize += size;

            while (this.totalSize > this.maxSize && this.entries.Last != null)
                this.Remove(this.entries.Last.Value.Key);

        }

    }


    public void Remove(string key)
    {

        lock (this.sync)
        {

            if (!this.nodes.Remove(key, out var node))
                return;

            this.entries.Remove(node);
            this.totalSize -= node.Value.Size;

        }

    }


}   // type: MemoryCache<TImage>
