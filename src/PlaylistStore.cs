using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using NLog;

/// <summary>
/// The playlists by id: local ones are saved in the data folder (playlists.xml), network ones are
/// changed through the server.
/// </summary>
public static class PlaylistStore
{
    /// <summary>
    /// Told of each local playlist that is loaded or copied, so the navigator adds its link.
    /// </summary>
    public delegate void PlaylistUpdateCallback(string id, string caption);

    private static readonly Logger logger = LogManager.GetLogger("PlaylistStore");
    private static readonly Dictionary<string, AlbumSelection> playlists = new Dictionary<string, AlbumSelection>();
    private static PlaylistUpdateCallback updated;

    private static string FilePath
    {
        get { return Path.Combine(AppPaths.hq(), "playlists.xml"); }
    }

    /// <summary>
    /// Loads the saved local playlists.
    /// </summary>
    public static void apq()
    {
        try
        {
            if (!File.Exists(FilePath))
                return;
            using (var reader = File.OpenRead(FilePath))
            {
                foreach (PlaylistWithSongs saved in (List<PlaylistWithSongs>)new XmlSerializer(typeof(List<PlaylistWithSongs>)).Deserialize(reader))
                {
                    var playlist = new AlbumSelection(AlbumSelection.PlaylistKind.Local, saved.id);
                    playlist.kz(saved.name);
                    foreach (Song song in saved.entry ?? new List<Song>())
                        playlist.ky(song);
                    wu(saved.id, playlist);
                }
            }
        }
        catch (Exception ex)
        {
            logger.Log(LogLevel.Error, ex);
        }
    }

    /// <summary>
    /// Tells the update callbacks of every local playlist.
    /// </summary>
    public static void wx()
    {
        foreach (AlbumSelection playlist in wu(AlbumSelection.PlaylistKind.Local).ToList())
            RaiseUpdated(playlist);
    }

    /// <summary>
    /// Saves the local playlists, each with its songs in the user's order.
    /// </summary>
    public static void ww()
    {
        var saved = wu(AlbumSelection.PlaylistKind.Local)
            .Select(playlist => new PlaylistWithSongs {id = playlist.ky(), name = playlist.kz(), entry = playlist.aot()}).ToList();
        Directory.CreateDirectory(AppPaths.hq());
        using (var writer = File.Create(FilePath))
            new XmlSerializer(typeof(List<PlaylistWithSongs>)).Serialize(writer, saved);
    }

    /// <summary>
    /// Forgets the network playlists before the library is loaded again.
    /// </summary>
    public static void wv()
    {
        apw(AlbumSelection.PlaylistKind.Share);
    }

    public static void wu(PlaylistUpdateCallback callback)
    {
        updated += callback;
    }

    public static AlbumSelection wu(string id)
    {
        AlbumSelection playlist;
        lock (playlists)
            return id != null && playlists.TryGetValue(id, out playlist) ? playlist : null;
    }

    public static void wu(string id, AlbumSelection playlist)
    {
        lock (playlists)
            playlists[id] = playlist;
    }

    public static List<AlbumSelection> wu(AlbumSelection.PlaylistKind kind)
    {
        lock (playlists)
            return playlists.Values.Where(playlist => playlist.aop() == kind).ToList();
    }

    /// <summary>
    /// Renames the stored playlist (the server is told by the caller for network ones).
    /// </summary>
    public static void wu(string id, string name)
    {
        AlbumSelection playlist = wu(id);
        if (playlist != null)
            playlist.kz(name);
    }

    /// <summary>
    /// Adds a song to the playlist now shown.
    /// </summary>
    public static void wu(Song song)
    {
        wu(new[] {song}, SharedState.fw(), false);
    }

    /// <summary>
    /// Adds songs to a playlist (through the server for a network one); switchView makes it the
    /// playlist now shown. Songs already in it are skipped; a missing playlist takes nothing.
    /// </summary>
    public static void wu(IEnumerable<Song> songs, AlbumSelection playlist, bool switchView)
    {
        if (playlist == null)
            return;
        List<Song> added = songs.Where(song => !playlist.aor().Contains(song)).ToList();
        if (playlist.aop() == AlbumSelection.PlaylistKind.Share && (added.Count == 0 || !AuthClient.AddToPlaylist(playlist.ky(), added)))
            return;
        foreach (Song song in added)
            playlist.ky(song);
        if (switchView)
            SharedState.fw(playlist);
    }

    /// <summary>
    /// Removes all playlists of a kind from the store.
    /// </summary>
    public static void apw(AlbumSelection.PlaylistKind kind)
    {
        lock (playlists)
            foreach (AlbumSelection playlist in playlists.Values.Where(p => p.aop() == kind).ToList())
                playlists.Remove(playlist.ky());
    }

    /// <summary>
    /// Deletes a playlist (on the server first for a network one); false when it is not deleted.
    /// </summary>
    public static bool apr(AlbumSelection playlist)
    {
        if (playlist.aop() == AlbumSelection.PlaylistKind.Share && !AuthClient.DeletePlaylist(playlist.ky()))
            return false;
        lock (playlists)
            return playlists.Remove(playlist.ky());
    }

    internal static void RaiseUpdated(AlbumSelection playlist)
    {
        try
        {
            if (updated != null)
                updated(playlist.ky(), playlist.kz());
        }
        catch (Exception ex)
        {
            logger.Log(LogLevel.Error, ex);
        }
    }
}
