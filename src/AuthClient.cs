using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;
using System.Xml.Serialization;
using NLog;
using Periscope.Properties;

/// <summary>
/// The music server's client: every call carries Settings.Server, User and Password; answers are
/// XML read with XmlSerializer, and a refused call raises ErrorReceived with the server's Error.
/// </summary>
public static class AuthClient
{
    private static readonly Logger logger = LogManager.GetLogger("AuthClient");
    private static User user;

    /// <summary>
    /// Raised with the server's Error, or with the failure's message when the server cannot be reached.
    /// </summary>
    public static event Action<Error> ErrorReceived;

    /// <summary>
    /// Raised when a login starts (busy) and when it ends.
    /// </summary>
    public static event Action LoginStarted;
    public static event Action LoginEnded;

    /// <summary>
    /// The server's answer to a login: the user and what the user may do.
    /// </summary>
    public class User
    {
        [XmlAttribute] public string name { get; set; }
        [XmlAttribute] public bool download { get; set; }
        [XmlAttribute] public bool remote { get; set; }
    }

    /// <summary>
    /// The signed-in user, null until a login succeeds.
    /// </summary>
    internal static User SignedIn
    {
        get { return user; }
    }

    /// <summary>
    /// Logs in with the saved server, user and password; true when the server accepts them.
    /// </summary>
    public static bool Login()
    {
        if (LoginStarted != null)
            LoginStarted();
        try
        {
            user = (User)Call(typeof(User), "login");
            return user != null;
        }
        finally
        {
            if (LoginEnded != null)
                LoginEnded();
        }
    }

    public static void SetRemoteGain(float gain)
    {
        Call(null, "remote", "action", "gain", "gain", gain.ToString(CultureInfo.InvariantCulture));
    }

    public static void SendRemoteCommand(QueueCommand command)
    {
        Call(null, "remote", "action", command.ToString());
    }

    /// <summary>
    /// Has the server's remote player play the song.
    /// </summary>
    public static bool RemotePlay(string id)
    {
        return Call(null, "remote", "action", "play", "id", id) != null;
    }

    /// <summary>
    /// The address the song streams from, starting offset seconds in; false while not signed in.
    /// </summary>
    public static bool TryGetStreamUrl(string id, int offset, out string url)
    {
        url = Url("stream", "id", id, "offset", offset.ToString(CultureInfo.InvariantCulture));
        return user != null;
    }

    /// <summary>
    /// Creates a network playlist with the songs.
    /// </summary>
    public static bool CreatePlaylist(string name, List<Song> songs)
    {
        return Call(typeof(PlaylistWithSongs), "playlist/create", SongArguments(songs, "name", name)) != null;
    }

    /// <summary>
    /// Renames a network playlist; the server refuses another owner's.
    /// </summary>
    public static bool RenamePlaylist(string id, string name)
    {
        return Call(null, "playlist/rename", "id", id, "name", name) != null;
    }

    internal static bool DeletePlaylist(string id)
    {
        return Call(null, "playlist/delete", "id", id) != null;
    }

    internal static bool AddToPlaylist(string id, IEnumerable<Song> songs)
    {
        return Call(null, "playlist/add", SongArguments(songs, "id", id)) != null;
    }

    internal static List<Song> GetSongs()
    {
        return (List<Song>)Call(typeof(List<Song>), "songs");
    }

    internal static List<PlaylistWithSongs> GetPlaylists()
    {
        return (List<PlaylistWithSongs>)Call(typeof(List<PlaylistWithSongs>), "playlists");
    }

    internal static Starred GetStarred()
    {
        return (Starred)Call(typeof(Starred), "starred");
    }

    internal static bool Scrobble(Song song)
    {
        return Call(null, "scrobble", "id", song.id) != null;
    }

    /// <summary>
    /// The song's cover image file (PNG) from the server, null when there is none.
    /// </summary>
    internal static byte[] GetCover(Song song)
    {
        try
        {
            using (WebResponse response = Request(Url("cover", "id", song.coverArt)))
            using (var memory = new MemoryStream())
            {
                response.GetResponseStream().CopyTo(memory);
                return response.ContentType == "image/png" ? memory.ToArray() : null;
            }
        }
        catch (Exception ex)
        {
            logger.Log(LogLevel.Error, ex);
            return null;
        }
    }

    private static string[] SongArguments(IEnumerable<Song> songs, string name, string value)
    {
        return new[] {name, value}.Concat(songs.SelectMany(song => new[] {"songId", song.id})).ToArray();
    }

    internal static string Url(string call, params string[] arguments)
    {
        string server = Settings.Default.Server.Trim().TrimEnd('/');
        if (!server.Contains("://"))
            server = "http://" + server;
        var url = new System.Text.StringBuilder(string.Format("{0}/{1}?u={2}&p={3}", server, call,
            Uri.EscapeDataString(Settings.Default.User), Uri.EscapeDataString(Settings.Default.Password)));
        for (int i = 0; i + 1 < arguments.Length; i += 2)
            url.AppendFormat("&{0}={1}", arguments[i], Uri.EscapeDataString(arguments[i + 1] ?? string.Empty));
        return url.ToString();
    }

    internal static WebResponse Request(string url)
    {
        WebRequest request = WebRequest.Create(url);
        request.Timeout = Settings.Default.timeout * 1000;
        return request.GetResponse();
    }

    /// <summary>
    /// Makes the call and reads the answer as the type (null type: the call only has to succeed,
    /// and an empty string comes back). Null when no server is set or the call fails.
    /// </summary>
    private static object Call(Type type, string call, params string[] arguments)
    {
        if (Settings.Default.Server.Trim().Length == 0)
            return null;
        try
        {
            using (WebResponse response = Request(Url(call, arguments)))
            using (XmlReader reader = XmlReader.Create(response.GetResponseStream()))
            {
                reader.MoveToContent();
                if (reader.LocalName == "Error")
                {
                    if (ErrorReceived != null)
                        ErrorReceived((Error)new XmlSerializer(typeof(Error)).Deserialize(reader));
                    return null;
                }
                return type == null ? string.Empty : new XmlSerializer(type).Deserialize(reader);
            }
        }
        catch (Exception ex)
        {
            logger.Log(LogLevel.Error, ex);
            if (ErrorReceived != null)
                ErrorReceived(new Error {message = ex.Message});
            return null;
        }
    }
}
