using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using NLog;

/// <summary>
/// The client's jobs with the server that run in the background, and the events they raise:
/// library download, network playlists, starred songs, scrobbles and the now-playing cover.
/// Handlers are called on the background thread; they marshal to the UI themselves.
/// </summary>
public static class AppEvents
{
    public delegate void SongDownloadedHandler(Song song);
    public delegate void LibraryLoadedHandler();
    public delegate void SongScrobbledHandler(Song song);
    public delegate void StarredHandler(Starred starred);
    public delegate void PlayerEventHandler(Song song, Image cover);
    public delegate void RefreshCallback(PlaylistWithSongs playlist);

    /// <summary>
    /// What the signed-in user may do: download songs (so they can be cached) and play on the
    /// server's remote player.
    /// </summary>
    public enum PlayerEventKind
    {
        Download,
        Remote
    }

    private static readonly Logger logger = LogManager.GetLogger("AppEvents");
    private static SongDownloadedHandler downloaded;
    private static LibraryLoadedHandler loaded;
    private static SongScrobbledHandler scrobbled;
    private static StarredHandler starred;
    private static PlayerEventHandler playing;
    private static RefreshCallback refreshed;
    private static volatile bool shutDown;

    public static void Subscribe(SongDownloadedHandler handler) { downloaded += handler; }
    public static void Unsubscribe(SongDownloadedHandler handler) { downloaded -= handler; }
    public static void Subscribe(LibraryLoadedHandler handler) { loaded += handler; }
    public static void Unsubscribe(LibraryLoadedHandler handler) { loaded -= handler; }
    public static void Subscribe(SongScrobbledHandler handler) { scrobbled += handler; }
    public static void Subscribe(StarredHandler handler) { starred += handler; }
    public static void Subscribe(PlayerEventHandler handler) { playing += handler; }
    public static void Unsubscribe(PlayerEventHandler handler) { playing -= handler; }
    public static void Subscribe(RefreshCallback handler) { refreshed += handler; }

    /// <summary>
    /// True once the server has accepted the login.
    /// </summary>
    public static bool IsSignedIn()
    {
        return AuthClient.SignedIn != null;
    }

    /// <summary>
    /// True when the signed-in user may do all of the given things.
    /// </summary>
    public static bool IsAllowed(params PlayerEventKind[] kinds)
    {
        AuthClient.User user = AuthClient.SignedIn;
        return user != null && kinds.All(kind => kind == PlayerEventKind.Download ? user.download : user.remote);
    }

    /// <summary>
    /// Stops the background jobs from raising events into a closing program.
    /// </summary>
    public static void Shutdown()
    {
        shutDown = true;
    }

    /// <summary>
    /// Downloads the whole library: the downloaded handlers for each song, then the loaded handlers
    /// (also when the download fails).
    /// </summary>
    public static Task DownloadLibrary()
    {
        return Run(() =>
        {
            try
            {
                foreach (Song song in AuthClient.GetSongs() ?? new List<Song>())
                    if (downloaded != null && !shutDown)
                        downloaded(song);
            }
            finally
            {
                if (loaded != null && !shutDown)
                    loaded();
            }
        });
    }

    /// <summary>
    /// Scrobbles the song to the server; the scrobbled handlers are told when the server takes it.
    /// </summary>
    public static Task Scrobble(Song song)
    {
        return Run(() =>
        {
            if (AuthClient.Scrobble(song) && scrobbled != null && !shutDown)
                scrobbled(song);
        });
    }

    /// <summary>
    /// The song now playing: its cover is fetched from the server and handed on with it.
    /// </summary>
    public static Task NowPlaying(Song song)
    {
        return Run(() =>
        {
            Image cover = LibraryService.Cover(song);
            if (playing != null && !shutDown)
                playing(song, cover);
        });
    }

    /// <summary>
    /// Reloads the network playlists in the background.
    /// </summary>
    public static Task ReloadPlaylistsInBackground()
    {
        return Run(ReloadPlaylists);
    }

    /// <summary>
    /// Reloads the network playlists on the calling thread: each one is handed to the refresh
    /// callbacks.
    /// </summary>
    public static void ReloadPlaylists()
    {
        foreach (PlaylistWithSongs playlist in AuthClient.GetPlaylists() ?? new List<PlaylistWithSongs>())
            if (refreshed != null && !shutDown)
                refreshed(playlist);
    }

    /// <summary>
    /// Fetches the starred songs and hands them to the starred handlers.
    /// </summary>
    public static Task SyncStarred()
    {
        return Run(() =>
        {
            Starred list = AuthClient.GetStarred();
            if (list != null && starred != null && !shutDown)
                starred(list);
        });
    }

    /// <summary>
    /// Copies the songs into a new network playlist of that name.
    /// </summary>
    public static Task CopyToNetwork(string name, List<Song> songs)
    {
        return Run(() =>
        {
            if (AuthClient.CreatePlaylist(name, songs))
                ReloadPlaylists();
        });
    }

    /// <summary>
    /// Copies the songs of the network playlist with that id into a new local playlist.
    /// </summary>
    public static void CopyToLocal(string id, List<Song> songs)
    {
        AlbumSelection network = PlaylistStore.Get(id);
        var copy = new AlbumSelection(AlbumSelection.PlaylistKind.Local);
        copy.SetName(network == null ? copy.GetName() : network.GetName());
        foreach (Song song in songs)
            copy.Add(song);
        PlaylistStore.Put(copy.GetId(), copy);
        PlaylistStore.RaiseUpdated(copy);
    }

    private static Task Run(Action job)
    {
        return Task.Factory.StartNew(() =>
        {
            try
            {
                job();
            }
            catch (Exception ex)
            {
                logger.Log(LogLevel.Error, ex);
            }
        });
    }
}
