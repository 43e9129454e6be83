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
    public delegate void bg(Song song);
    public delegate void bf();
    public delegate void be(Song song);
    public delegate void bh(Starred starred);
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
    private static bg downloaded;
    private static bf loaded;
    private static be scrobbled;
    private static bh starred;
    private static PlayerEventHandler playing;
    private static RefreshCallback refreshed;
    private static volatile bool shutDown;

    public static void gr(bg handler) { downloaded += handler; }
    public static void gs(bg handler) { downloaded -= handler; }
    public static void gr(bf handler) { loaded += handler; }
    public static void gs(bf handler) { loaded -= handler; }
    public static void gr(be handler) { scrobbled += handler; }
    public static void gr(bh handler) { starred += handler; }
    public static void gr(PlayerEventHandler handler) { playing += handler; }
    public static void gs(PlayerEventHandler handler) { playing -= handler; }
    public static void gr(RefreshCallback handler) { refreshed += handler; }

    /// <summary>
    /// True once the server has accepted the login.
    /// </summary>
    public static bool ani()
    {
        return AuthClient.SignedIn != null;
    }

    /// <summary>
    /// True when the signed-in user may do all of the given things.
    /// </summary>
    public static bool gr(params PlayerEventKind[] kinds)
    {
        AuthClient.User user = AuthClient.SignedIn;
        return user != null && kinds.All(kind => kind == PlayerEventKind.Download ? user.download : user.remote);
    }

    /// <summary>
    /// Stops the background jobs from raising events into a closing program.
    /// </summary>
    public static void gr()
    {
        shutDown = true;
    }

    /// <summary>
    /// Downloads the whole library: bg for each song, then bf (also when the download fails).
    /// </summary>
    public static Task gt()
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
    /// Scrobbles the song to the server; be is raised when the server takes it.
    /// </summary>
    public static Task gt(Song song)
    {
        return Run(() =>
        {
            if (AuthClient.Scrobble(song) && scrobbled != null && !shutDown)
                scrobbled(song);
        });
    }

    public static void ShareSong(Song song)
    {
        gt(song);
    }

    /// <summary>
    /// The song now playing: its cover is fetched from the server and handed on with it.
    /// </summary>
    public static Task gr(Song song)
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
    public static Task gv()
    {
        return Run(gu);
    }

    /// <summary>
    /// Reloads the network playlists on the calling thread: each one is handed to the refresh
    /// callbacks.
    /// </summary>
    public static void gu()
    {
        foreach (PlaylistWithSongs playlist in AuthClient.GetPlaylists() ?? new List<PlaylistWithSongs>())
            if (refreshed != null && !shutDown)
                refreshed(playlist);
    }

    /// <summary>
    /// Fetches the starred songs and raises bh with them.
    /// </summary>
    public static Task gs()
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
    public static Task gr(string name, List<Song> songs)
    {
        return Run(() =>
        {
            if (AuthClient.hk(name, songs))
                gu();
        });
    }

    /// <summary>
    /// Copies the songs of the network playlist with that id into a new local playlist.
    /// </summary>
    public static void gs(string id, List<Song> songs)
    {
        AlbumSelection network = PlaylistStore.wu(id);
        var copy = new AlbumSelection(AlbumSelection.PlaylistKind.Local);
        copy.kz(network == null ? copy.kz() : network.kz());
        foreach (Song song in songs)
            copy.ky(song);
        PlaylistStore.wu(copy.ky(), copy);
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
