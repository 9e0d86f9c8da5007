/*
 * Enumerates image load origins; None is the default, zero-valued member.
 */
namespace WelbeBex.ImageLoader
{
    public enum LoadSource
    {
        None,
        Origin,
        MemoryCache,
        DiskCache
    }
}
