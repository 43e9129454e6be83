internal static partial class SongCache
{
    /// <summary>
    /// Which song AddSong evicts when the cache is over capacity. The values are stored in the
    /// cacheCleanup setting and are the Options radio group's indexes.
    /// </summary>
    internal enum CleanupPolicy
    {
        OldestAdded,
        LeastRecentlyPlayed
    }
}
