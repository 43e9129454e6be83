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

    private static SongAddedHandler songAdded = null;
    private static SongRemovedHandler songRemoved = null;
    private static CacheClearedHandler cacheCleared = null;
    private static SortedList<int, LocalSong> songs = null;
    private static CleanupPolicy cleanupPolicy = CleanupPolicy.OldestAdded;
    private static long capacityMegabytes = 0L;
    private static bool enabled = false;
    private static Logger logger = NLog.LogManager.GetLogger("DebugLogger");

    #endregion Private Fields

    #region Internal Events

    internal delegate void CacheClearedHandler();

    internal delegate void SongAddedHandler(Song song);

    internal delegate void SongRemovedHandler(string songId);

    internal static void AddSongAddedHandler(SongAddedHandler e)
    {
        SongAddedHandler current = songAdded;
        SongAddedHandler previous;
        do
        {
            previous = current;
            SongAddedHandler combined = (SongAddedHandler)Delegate.Combine(previous, e);
            current = System.Threading.Interlocked.CompareExchange(ref songAdded, combined, previous);
        }
        while (current != previous);
    }

    internal static void RemoveSongAddedHandler(SongAddedHandler e)
    {
        SongAddedHandler current = songAdded;
        SongAddedHandler previous;
        do
        {
            previous = current;
            SongAddedHandler remaining = (SongAddedHandler)Delegate.Remove(previous, e);
            current = System.Threading.Interlocked.CompareExchange(ref songAdded, remaining, previous);
        }
        while (current != previous);
    }

    internal static void AddSongRemovedHandler(SongRemovedHandler e)
    {
        SongRemovedHandler current = songRemoved;
        SongRemovedHandler previous;
        do
        {
            previous = current;
            SongRemovedHandler combined = (SongRemovedHandler)Delegate.Combine(previous, e);
            current = System.Threading.Interlocked.CompareExchange(ref songRemoved, combined, previous);
        }
        while (current != previous);
    }

    internal static void RemoveSongRemovedHandler(SongRemovedHandler e)
    {
        SongRemovedHandler current = songRemoved;
        SongRemovedHandler previous;
        do
        {
            previous = current;
            SongRemovedHandler remaining = (SongRemovedHandler)Delegate.Remove(previous, e);
            current = System.Threading.Interlocked.CompareExchange(ref songRemoved, remaining, previous);
        }
        while (current != previous);
    }

    internal static void AddCacheClearedHandler(CacheClearedHandler e)
    {
        CacheClearedHandler current = cacheCleared;
        CacheClearedHandler previous;
        do
        {
            previous = current;
            CacheClearedHandler combined = (CacheClearedHandler)Delegate.Combine(previous, e);
            current = System.Threading.Interlocked.CompareExchange(ref cacheCleared, combined, previous);
        }
        while (current != previous);
    }

    internal static void RemoveCacheClearedHandler(CacheClearedHandler e)
    {
        CacheClearedHandler current = cacheCleared;
        CacheClearedHandler previous;
        do
        {
            previous = current;
            CacheClearedHandler remaining = (CacheClearedHandler)Delegate.Remove(previous, e);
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

    public static void SetCleanupPolicy(CleanupPolicy e)
    {
        cleanupPolicy = e;
    }

    public static long GetCapacityMegabytes()
    {
        return capacityMegabytes;
    }

    public static void SetCapacityMegabytes(long e)
    {
        capacityMegabytes = e;
    }

    public static bool IsEnabled()
    {
        return enabled;
    }

    public static void SetEnabled(bool e)
    {
        enabled = e;
    }

    #endregion Public Properties

    #region Public Methods

    public static void LoadSettings()
    {
        songs = new SortedList<int, LocalSong>(100);
        SetCleanupPolicy((CleanupPolicy)Periscope.Properties.Settings.Default.cacheCleanup);
        SetCapacityMegabytes(Periscope.Properties.Settings.Default.cacheCapacity);
        SetEnabled(Periscope.Properties.Settings.Default.cacheEnabled);
        ReadSongList();
    }

    public static void SaveSettings()
    {
        Periscope.Properties.Settings.Default.cacheCleanup = (int)GetCleanupPolicy();
        Periscope.Properties.Settings.Default.cacheCapacity = GetCapacityMegabytes();
        Periscope.Properties.Settings.Default.cacheEnabled = IsEnabled();
        Periscope.Properties.Settings.Default.Save();
        WriteSongList();
    }

    public static bool TryGetSongIds(out List<string> e)
    {
        bool result = false;
        e = null;

        try
        {
            var query = from entry in songs select entry.Value.SongID;
            e = query.ToList();
            result = true;
        }
        catch (Exception ex)
        {
            result = false;
            logger.Log(LogLevel.Error, ex);
        }
        return result;
    }

    public static bool TryClearAll(out string e)
    {
        bool result = false;
        e = null;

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
            e = ex.Message;
        }

        return result;
    }

    public static bool IsSongAvailable(Song e, bool checkFile)
    {
        if ((e == null) || (songs == null) || (songs.Count == 0))
        {
            return false;
        }

        bool available = false;
        try
        {
            if (IsCached(e))
            {
                if (checkFile)
                {
                    string path;
                    if (TryGetFilePath(e, out path))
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

    public static bool IsCached(Song e)
    {
        if ((songs == null) || (songs.Count == 0))
        {
            return false;
        }

        bool cached = false;
        try
        {
            int hash;

            if (TryGetHash(e, out hash))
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

    public static void AddSong(Song e)
    {
        if (!IsEnabled())
        {
            return;
        }
        if (IsCached(e))
        {
            return;
        }

        int hash;
        if (TryGetHash(e, out hash))
        {
            var query = songs.Values.Select(item => item.Bytes);
            double total = query.Sum();
            if ((e.size + total) > (GetCapacityMegabytes() * 1024 * 1024))
            {
                do
                {
                    RemoveByPolicy(GetCleanupPolicy());
                    if (songs.Count == 0)
                    {
                        break;
                    }
                    var query1 = songs.Values.Select(item => item.Bytes);
                    total = query1.Sum();
                }
                while ((e.size + total) > (GetCapacityMegabytes() * 1024 * 1024));
            }
            songs.Add(hash, new LocalSong
                        {
                            Bytes = e.size,
                            DateAdded = DateTime.Now,
                            HashedSongID = hash,
                            SongID = e.id
                            ,
                            LastPlayed = DateTime.Now
                        });

            if (songAdded != null)
            {
                songAdded(e);
            }
        }
    }

    public static void TouchSong(Song e)
    {
        int hash;
        if (TryGetHash(e, out hash))
        {
            if (songs.ContainsKey(hash))
            {
                songs[hash].LastPlayed = DateTime.Now;
            }
        }
    }
    #endregion Public Methods
    #region Private Methods
    private static void RemoveByPolicy(CleanupPolicy e)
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
            switch (e)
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

    private static void WriteSongList()
    {
        if (songs == null)
        {
            return;
        }
        string e = Path.Combine(AppPaths.GetDataFolder(), "cachesongs.xml");

        XmlSerializer serializer = new XmlSerializer(typeof(List<LocalSong>));

        using (System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(e))
        {
            serializer.Serialize(writer, songs.Values.ToList());
        }
    }

    private static void ReadSongList()
    {
        try
        {
            string e = Path.Combine(AppPaths.GetDataFolder(), "cachesongs.xml");
            if (File.Exists(e))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(List<LocalSong>));

                using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(e))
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
        catch (Exception e1)
        {
            logger.Log(LogLevel.Error, e1);
        }
    }

    public static void RemoveSong(Song e)
    {
        if (!IsEnabled())
        {
            return;
        }
        try
        {
            int hash;

            if (IsCached(e) && TryGetHash(e, out hash))
            {
                RemoveByHash(hash);
            }
        }
        catch (Exception e1)
        {
            logger.Log(LogLevel.Error, e1);
        }
    }

    private static void RemoveByHash(int e)
    {
        try
        {
            string path;

            if (TryGetFilePath(e, out path) && songs.ContainsKey(e))
            {
                string songId = songs[e].SongID;
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                songs.Remove(e);
                if (songRemoved != null)
                {
                    songRemoved(songId);
                }
            }
        }
        catch (Exception ez1)
        {
            logger.Log(LogLevel.Error, ez1);
        }
    }

    private static bool TryGetHash(Song e, out int hash)
    {
        bool result = false;
        hash = 0;
        if ((e == null) || (e.id == null))
        {
            return false;
        }

        try
        {
            hash = Math.Abs(((e.id.GetHashCode())));
            result = true;
        }
        catch (Exception e1)
        {
            result = false;
            logger.Log(LogLevel.Error, e1);
        }
        return result;
    }

    public static bool TryGetFilePath(Song e, out string path)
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

            if (TryGetHash(e, out hash) && TryGetFilePath(hash, out path))
            {
                result = true;
            }
        }
        catch (Exception e1)
        {
            result = false;
            logger.Log(LogLevel.Error, e1);
        }
        return result;
    }

    private static bool TryGetFilePath(int e, out string path)
    {
        bool result = false;
        path = null;
        if (e < 100)
        {
            return false;
        }

        try
        {
            char[] digits = e.ToString().ToCharArray();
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
        catch (Exception e1)
        {
            result = false;
            logger.Log(LogLevel.Error, e1);
        }
        return result;
    }
    #endregion Private Methods
}

#endregion Public Classes
