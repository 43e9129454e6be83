/*
 * A size-limited index of songs kept as mp3 files under the cache folder, keyed by a positive hash
 * of each song's id. LoadSettings must run first: it creates the sorted list, reads the policy,
 * capacity and enabled flag from settings, and loads cachesongs.xml. Until it has run, queries
 * return false, and AddSong and TouchSong cannot work. AddSong evicts entries under the chosen
 * cleanup policy until the new song fits. RemoveByHash deletes a file together with its entry, and
 * SaveSettings writes the settings and the list back. Added, removed and cleared notifications go
 * out through three delegate fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using NLog;
using Periscope;
using Periscope.ScopeTypes;

#region Public Classes

internal static partial class SongCache
{
    #region Private Fields

    /// <summary>
    /// Notification lists, null while they have no subscribers, each replaced only through the
    /// compare-and-swap methods below.
    /// </summary>
    private static SongAddedHandler songAdded = null;
    private static SongRemovedHandler songRemoved = null;
    private static CacheClearedHandler cacheCleared = null;
    /// <summary>
    /// The key equals both LocalSong.HashedSongID and the numeric file name on disk, so the list is
    /// ordered by hash, not by age.
    /// </summary>
    private static SortedList<int, LocalSong> songs = null;
    private static CleanupPolicy cleanupPolicy = CleanupPolicy.OldestAdded;
    /// <summary>
    /// AddSong multiplies this by 1024 * 1024 on every check; with 0, any song with a positive size
    /// evicts every existing entry before it is added.
    /// </summary>
    private static long capacityMegabytes = 0L;
    private static bool enabled = false;
    private static Logger logger = NLog.LogManager.GetLogger("DebugLogger");

    #endregion Private Fields

    #region Internal Events

    internal delegate void CacheClearedHandler();

    internal delegate void SongAddedHandler(Song song);

    internal delegate void SongRemovedHandler(string songId);

    /// <summary>
    /// Publishes a combined delegate only if songAdded still equals the snapshot it was built from,
    /// and retries with the newer value otherwise, so concurrent registrations are not lost.
    /// </summary>
    internal static void AddSongAddedHandler(SongAddedHandler handler)
    {
        SongAddedHandler current = songAdded;
        SongAddedHandler previous;
        do
        {
            previous = current;
            SongAddedHandler combined = (SongAddedHandler)Delegate.Combine(previous, handler);
            current = System.Threading.Interlocked.CompareExchange(ref songAdded, combined, previous);
        }
        while (current != previous);
    }

    internal static void RemoveSongAddedHandler(SongAddedHandler handler)
    {
        SongAddedHandler current = songAdded;
        SongAddedHandler previous;
        do
        {
            previous = current;
            SongAddedHandler remaining = (SongAddedHandler)Delegate.Remove(previous, handler);
            current = System.Threading.Interlocked.CompareExchange(ref songAdded, remaining, previous);
        }
        while (current != previous);
    }

    /// <summary>
    /// Same compare-and-swap registration for removal notifications. These carry only the id
    /// string, because RemoveByHash raises them after the entry is gone.
    /// </summary>
    internal static void AddSongRemovedHandler(SongRemovedHandler handler)
    {
        SongRemovedHandler current = songRemoved;
        SongRemovedHandler previous;
        do
        {
            previous = current;
            SongRemovedHandler combined = (SongRemovedHandler)Delegate.Combine(previous, handler);
            current = System.Threading.Interlocked.CompareExchange(ref songRemoved, combined, previous);
        }
        while (current != previous);
    }

    internal static void RemoveSongRemovedHandler(SongRemovedHandler handler)
    {
        SongRemovedHandler current = songRemoved;
        SongRemovedHandler previous;
        do
        {
            previous = current;
            SongRemovedHandler remaining = (SongRemovedHandler)Delegate.Remove(previous, handler);
            current = System.Threading.Interlocked.CompareExchange(ref songRemoved, remaining, previous);
        }
        while (current != previous);
    }

    /// <summary>
    /// Subscribers are notified once per TryClearAll, after any per-song removal notifications.
    /// </summary>
    internal static void AddCacheClearedHandler(CacheClearedHandler handler)
    {
        CacheClearedHandler current = cacheCleared;
        CacheClearedHandler previous;
        do
        {
            previous = current;
            CacheClearedHandler combined = (CacheClearedHandler)Delegate.Combine(previous, handler);
            current = System.Threading.Interlocked.CompareExchange(ref cacheCleared, combined, previous);
        }
        while (current != previous);
    }

    internal static void RemoveCacheClearedHandler(CacheClearedHandler handler)
    {
        CacheClearedHandler current = cacheCleared;
        CacheClearedHandler previous;
        do
        {
            previous = current;
            CacheClearedHandler remaining = (CacheClearedHandler)Delegate.Remove(previous, handler);
            current = System.Threading.Interlocked.CompareExchange(ref cacheCleared, remaining, previous);
        }
        while (current != previous);
    }

    #endregion Internal Events

    #region Public Properties

    public static CleanupPolicy GetCleanupPolicy()
    {
        return cleanupPolicy;
    }

    public static void SetCleanupPolicy(CleanupPolicy policy)
    {
        cleanupPolicy = policy;
    }

    public static long GetCapacityMegabytes()
    {
        return capacityMegabytes;
    }

    public static void SetCapacityMegabytes(long megabytes)
    {
        capacityMegabytes = megabytes;
    }

    public static bool IsEnabled()
    {
        return enabled;
    }

    /// <summary>
    /// When disabled, AddSong, RemoveSong, RemoveByPolicy and the public TryGetFilePath do nothing.
    /// IsCached, TouchSong and TryClearAll still act on the list.
    /// </summary>
    public static void SetEnabled(bool value)
    {
        enabled = value;
    }

    #endregion Public Properties

    #region Public Methods

    /// <summary>
    /// Replaces any existing list with an empty one before reading, so a second call reloads from
    /// disk instead of merging. The 100 is only an initial capacity, not a limit.
    /// </summary>
    public static void LoadSettings()
    {
        songs = new SortedList<int, LocalSong>(100);
        SetCleanupPolicy((CleanupPolicy)Periscope.Properties.Settings.Default.cacheCleanup);
        SetCapacityMegabytes(Periscope.Properties.Settings.Default.cacheCapacity);
        SetEnabled(Periscope.Properties.Settings.Default.cacheEnabled);
        ReadSongList();
    }

    /// <summary>
    /// Settings are saved before the list. WriteSongList has no catch of its own, so a write
    /// failure reaches the caller after the settings have already been stored.
    /// </summary>
    public static void SaveSettings()
    {
        Periscope.Properties.Settings.Default.cacheCleanup = (int)GetCleanupPolicy();
        Periscope.Properties.Settings.Default.cacheCapacity = GetCapacityMegabytes();
        Periscope.Properties.Settings.Default.cacheEnabled = IsEnabled();
        Periscope.Properties.Settings.Default.Save();
        WriteSongList();
    }

    /// <summary>
    /// Ids come out in hash-key order. If LoadSettings has not run, the query throws on the null
    /// list, and the failure is logged and returned as false.
    /// </summary>
    public static bool TryGetSongIds(out List<string> ids)
    {
        bool result = false;
        ids = null;

        try
        {
            var query = from entry in songs select entry.Value.SongID;
            ids = query.ToList();
            result = true;
        }
        catch (Exception ex)
        {
            result = false;
            logger.Log(LogLevel.Error, ex);
        }
        return result;
    }

    /// <summary>
    /// Only mp3 files whose name parses as an int and matches an entry in the list are deleted,
    /// through RemoveByHash, which also raises songRemoved for each. Files with other names, or
    /// with no matching entry, stay on disk.
    /// </summary>
    public static bool TryClearAll(out string error)
    {
        bool result = false;
        error = null;

        try
        {
            if (Directory.Exists(AppPaths.GetCacheFolder()))
            {
                Int32 hash;

                foreach (string file in Directory.GetFiles(AppPaths.GetCacheFolder(), "*.mp3", SearchOption.AllDirectories))
                {
                    if (int.TryParse(Path.GetFileNameWithoutExtension(file), out hash))
                    {
                        RemoveByHash(hash);
                    }
                }
            }
            // With the saved list deleted, the next LoadSettings starts empty unless SaveSettings
            // writes the file again first.
            string listPath = Path.Combine(AppPaths.GetDataFolder(), "cachesongs.xml");
            if (File.Exists(listPath))
            {
                File.Delete(listPath);
            }
            if (cacheCleared != null)
            {
                cacheCleared();
            }
            result = true;
        }
        catch (Exception ex)
        {
            error = ex.Message;
        }

        return result;
    }

    /// <summary>
    /// With checkFile set, the song must also exist on disk. Because the public TryGetFilePath
    /// returns false while the cache is disabled, that check then always reports unavailable.
    /// </summary>
    public static bool IsSongAvailable(Song song, bool checkFile)
    {
        if ((song == null) || (songs == null) || (songs.Count == 0))
        {
            return false;
        }

        bool available = false;
        try
        {
            if (IsCached(song))
            {
                if (checkFile)
                {
                    string path;
                    if (TryGetFilePath(song, out path))
                    {
                        if (File.Exists(path))
                        {
                            available = true;
                        }
                    }
                }
                else
                {
                    available = true;
                }
            }
        }
        catch (Exception ex)
        {
            available = false;
            logger.Log(LogLevel.Error, ex);
        }
        return available;
    }

    /// <summary>
    /// Membership is decided by hash alone, so two ids with the same hash count as one cached song.
    /// </summary>
    public static bool IsCached(Song song)
    {
        if ((songs == null) || (songs.Count == 0))
        {
            return false;
        }

        bool cached = false;
        try
        {
            int hash;

            if (TryGetHash(song, out hash))
            {
                cached = songs.ContainsKey(hash);
            }
        }
        catch (Exception ex)
        {
            cached = false;
            logger.Log(LogLevel.Error, ex);
        }
        return cached;
    }

    /// <summary>
    /// Records the entry only; no file is written here.
    /// </summary>
    public static void AddSong(Song song)
    {
        if (!IsEnabled())
        {
            return;
        }
        if (IsCached(song))
        {
            return;
        }

        int hash;
        if (TryGetHash(song, out hash))
        {
            // Example: with a capacity of 100, the limit is 104,857,600 bytes. If cached entries
            // total 100,000,000 and the new song is 5,000,000, the sum of 105,000,000 is over the
            // limit, so one entry is evicted and the total recomputed.
            double total = songs.Values.Select(item => item.Bytes).Sum();
            if ((song.size + total) > (GetCapacityMegabytes() * 1024 * 1024))
            {
                do
                {
                    RemoveByPolicy(GetCleanupPolicy());
                    // Stopping when the list is empty means a song larger than the whole capacity
                    // is still added once everything else has been evicted.
                    if (songs.Count == 0)
                    {
                        break;
                    }
                    total = songs.Values.Select(item => item.Bytes).Sum();
                }
                while ((song.size + total) > (GetCapacityMegabytes() * 1024 * 1024));
            }
            // Both timestamps are set to now, so the new song is the last candidate for eviction
            // under either policy. The IsCached check above keeps Add from seeing a duplicate key.
            songs.Add(hash, new LocalSong
                        {
                            Bytes = song.size,
                            DateAdded = DateTime.Now,
                            HashedSongID = hash,
                            SongID = song.id
                            ,
                            LastPlayed = DateTime.Now
                        });

            if (songAdded != null)
            {
                songAdded(song);
            }
        }
    }

    /// <summary>
    /// Updates the timestamp that the LeastRecentlyPlayed policy sorts on. Unknown songs are
    /// ignored, and the enabled flag is not checked.
    /// </summary>
    public static void TouchSong(Song song)
    {
        int hash;
        if (TryGetHash(song, out hash))
        {
            if (songs.ContainsKey(hash))
            {
                songs[hash].LastPlayed = DateTime.Now;
            }
        }
    }
    #endregion Public Methods
    #region Private Methods
    /// <summary>
    /// Evicts at most one entry per call. On a tie, the entry with the lowest hash is chosen,
    /// because Values are in key order and OrderBy is stable. A policy value outside the two cases
    /// removes nothing.
    /// </summary>
    private static void RemoveByPolicy(CleanupPolicy policy)
    {
        if (!IsEnabled())
        {
            return;
        }
        try
        {
            if ((songs == null) || (songs.Count == 0))
            {
                return;
            }
            LocalSong song = null;
            switch (policy)
            {
                case CleanupPolicy.OldestAdded:
                    {
                        song = songs.Values.OrderBy(item => item.DateAdded).First(); // Remove the song added first.
                        break;
                    }
                case CleanupPolicy.LeastRecentlyPlayed:
                    {
                        song = songs.Values.OrderBy(item => item.LastPlayed).First(); // Remove least recently played song.
                        break;
                    }
            }
            if (song != null)
            {
                RemoveByHash(song.HashedSongID);
            }
        }
        catch (Exception ex)
        {
            logger.Log(LogLevel.Error, ex);
        }
    }

    /// <summary>
    /// Only the values are serialized; ReadSongList rebuilds the keys from each HashedSongID. Any
    /// existing file is overwritten.
    /// </summary>
    private static void WriteSongList()
    {
        if (songs == null)
        {
            return;
        }
        string path = Path.Combine(AppPaths.GetDataFolder(), "cachesongs.xml");

        XmlSerializer serializer = new XmlSerializer(typeof(List<LocalSong>));

        using (System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(path))
        {
            serializer.Serialize(writer, songs.Values.ToList());
        }
    }

    /// <summary>
    /// The list is cleared only after deserialization succeeds, so an unreadable file leaves it as
    /// it was. A duplicate HashedSongID in the file makes Add throw partway through, which is
    /// logged and leaves a partial list.
    /// </summary>
    private static void ReadSongList()
    {
        try
        {
            string path = Path.Combine(AppPaths.GetDataFolder(), "cachesongs.xml");
            if (File.Exists(path))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(List<LocalSong>));

                using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(path))
                {
                    List<LocalSong> loaded = (List<LocalSong>)serializer.Deserialize(reader);
                    songs.Clear();
                    foreach (LocalSong song in loaded)
                    {
                        songs.Add(song.HashedSongID, song);
                    }
                    loaded.Clear();
                    loaded = null;
                }
            }
        }
        catch (Exception ex)
        {
            logger.Log(LogLevel.Error, ex);
        }
    }

    public static void RemoveSong(Song song)
    {
        if (!IsEnabled())
        {
            return;
        }
        try
        {
            int hash;

            if (IsCached(song) && TryGetHash(song, out hash))
            {
                RemoveByHash(hash);
            }
        }
        catch (Exception ex)
        {
            logger.Log(LogLevel.Error, ex);
        }
    }

    /// <summary>
    /// Acts only when a path can be built and the hash is in the list. The SongID is read before
    /// removal so the event can carry it. If the file delete throws, the entry stays and no event
    /// is raised.
    /// </summary>
    private static void RemoveByHash(int hash)
    {
        try
        {
            string path;

            if (TryGetFilePath(hash, out path) && songs.ContainsKey(hash))
            {
                string songId = songs[hash].SongID;
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                songs.Remove(hash);
                if (songRemoved != null)
                {
                    songRemoved(songId);
                }
            }
        }
        catch (Exception ex)
        {
            logger.Log(LogLevel.Error, ex);
        }
    }

    /// <summary>
    /// Keys saved to disk stay valid only while the runtime returns the same string hash code in
    /// later processes. If the code is int.MinValue, Math.Abs throws; the catch logs it and reports
    /// false.
    /// </summary>
    private static bool TryGetHash(Song song, out int hash)
    {
        bool result = false;
        hash = 0;
        if ((song == null) || (song.id == null))
        {
            return false;
        }

        try
        {
            hash = Math.Abs(((song.id.GetHashCode())));
            result = true;
        }
        catch (Exception ex)
        {
            result = false;
            logger.Log(LogLevel.Error, ex);
        }
        return result;
    }

    /// <summary>
    /// Builds where the file would be; it checks neither that the file exists nor that the song is
    /// in the list.
    /// </summary>
    public static bool TryGetFilePath(Song song, out string path)
    {
        bool result = false;
        path = null;
        if (!IsEnabled())
        {
            return false;
        }

        try
        {
            int hash;

            if (TryGetHash(song, out hash) && TryGetFilePath(hash, out path))
            {
                result = true;
            }
        }
        catch (Exception ex)
        {
            result = false;
            logger.Log(LogLevel.Error, ex);
        }
        return result;
    }

    /// <summary>
    /// Spreads files over two levels of folders named by the first two digits. Example: hash 12345
    /// gives 1\2\12345.mp3 under the cache folder. Hashes below 100 return false with a null path,
    /// so such entries cannot be removed through RemoveByHash.
    /// </summary>
    private static bool TryGetFilePath(int hash, out string path)
    {
        bool result = false;
        path = null;
        if (hash < 100)
        {
            return false;
        }

        try
        {
            char[] digits = hash.ToString().ToCharArray();
            StringBuilder builder = new StringBuilder();
            builder.Append(digits[0]);
            builder.Append('\\');
            builder.Append(digits[1]);
            builder.Append('\\');
            builder.Append(new string(digits));
            builder.Append(".mp3");
            path = Path.Combine(AppPaths.GetCacheFolder(), builder.ToString());
            result = true;
        }
        catch (Exception ex)
        {
            result = false;
            logger.Log(LogLevel.Error, ex);
        }
        return result;
    }
    #endregion Private Methods
}

#endregion Public Classes
