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
        get { return Path.Combine(AppPaths.GetDataFolder(), "playlists.xml"); }
    }

    /// <summary>
    /// Loads the saved local playlists.
    /// </summary>
    public static void Load()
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
                    playlist.SetName(saved.name);
                    foreach (Song song in saved.entry ?? new List<Song>())
                        playlist.Add(song);
                    Put(saved.id, playlist);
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
    public static void AnnounceLocalPlaylists()
    {
        foreach (AlbumSelection playlist in GetAll(AlbumSelection.PlaylistKind.Local).ToList())
            RaiseUpdated(playlist);
    }

    /// <summary>
    /// Saves the local playlists, each with its songs in the user's order.
    /// </summary>
    public static void Save()
    {
        var saved = GetAll(AlbumSelection.PlaylistKind.Local)
            .Select(playlist => new PlaylistWithSongs {id = playlist.GetId(), name = playlist.GetName(), entry = playlist.GetOrderedSongs()}).ToList();
        Directory.CreateDirectory(AppPaths.GetDataFolder());
        using (var writer = File.Create(FilePath))
            new XmlSerializer(typeof(List<PlaylistWithSongs>)).Serialize(writer, saved);
    }

    /// <summary>
    /// Forgets the network playlists before the library is loaded again.
    /// </summary>
    public static void ClearNetworkPlaylists()
    {
        RemoveAll(AlbumSelection.PlaylistKind.Share);
    }

    public static void AddUpdateCallback(PlaylistUpdateCallback callback)
    {
        updated += callback;
    }

    public static AlbumSelection Get(string id)
    {
        AlbumSelection playlist;
        lock (playlists)
            return id != null && playlists.TryGetValue(id, out playlist) ? playlist : null;
    }

    public static void Put(string id, AlbumSelection playlist)
    {
        lock (playlists)
            playlists[id] = playlist;
    }

    public static List<AlbumSelection> GetAll(AlbumSelection.PlaylistKind kind)
    {
        lock (playlists)
            return playlists.Values.Where(playlist => playlist.GetKind() == kind).ToList();
    }

    /// <summary>
    /// Renames the stored playlist (the server is told by the caller for network ones).
    /// </summary>
    public static void Rename(string id, string name)
    {
        AlbumSelection playlist = Get(id);
        if (playlist != null)
            playlist.SetName(name);
    }

    /// <summary>
    /// Adds a song to the playlist now shown.
    /// </summary>
    public static void AddToCurrent(Song song)
    {
        AddSongs(new[] {song}, SharedState.GetCurrent(), false);
    }

    /// <summary>
    /// Adds songs to a playlist (through the server for a network one); switchView makes it the
    /// playlist now shown. Songs already in it are skipped; a missing playlist takes nothing.
    /// </summary>
    public static void AddSongs(IEnumerable<Song> songs, AlbumSelection playlist, bool switchView)
    {
        if (playlist == null)
            return;
        List<Song> added = songs.Where(song => !playlist.GetSongs().Contains(song)).ToList();
        if (playlist.GetKind() == AlbumSelection.PlaylistKind.Share && (added.Count == 0 || !AuthClient.AddToPlaylist(playlist.GetId(), added)))
            return;
        foreach (Song song in added)
            playlist.Add(song);
        if (switchView)
            SharedState.SetCurrent(playlist);
    }

    /// <summary>
    /// Removes all playlists of a kind from the store.
    /// </summary>
    public static void RemoveAll(AlbumSelection.PlaylistKind kind)
    {
        lock (playlists)
            foreach (AlbumSelection playlist in playlists.Values.Where(p => p.GetKind() == kind).ToList())
                playlists.Remove(playlist.GetId());
    }

    /// <summary>
    /// Deletes a playlist (on the server first for a network one); false when it is not deleted.
    /// </summary>
    public static bool Delete(AlbumSelection playlist)
    {
        if (playlist.GetKind() == AlbumSelection.PlaylistKind.Share && !AuthClient.DeletePlaylist(playlist.GetId()))
            return false;
        lock (playlists)
            return playlists.Remove(playlist.GetId());
    }

    internal static void RaiseUpdated(AlbumSelection playlist)
    {
        try
        {
            if (updated != null)
                updated(playlist.GetId(), playlist.GetName());
        }
        catch (Exception ex)
        {
            logger.Log(LogLevel.Error, ex);
        }
    }
}
