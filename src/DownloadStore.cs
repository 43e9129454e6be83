using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using NLog;

/// <summary>
/// The library list downloaded from the server, kept across starts in the data folder
/// (library.xml), the BindingSource the song grid is bound to, and the starred songs.
/// </summary>
public static class DownloadStore
{
    private static readonly Logger logger = LogManager.GetLogger("DownloadStore");
    private static List<Song> songs;
    private static HashSet<string> ids = new HashSet<string>();
    private static BindingSource source;
    private static List<Song> starred = new List<Song>();

    private static string FilePath
    {
        get { return Path.Combine(AppPaths.GetDataFolder(), "library.xml"); }
    }

    /// <summary>
    /// Loads the list saved by Save (an empty list when there is none).
    /// </summary>
    public static void Load()
    {
        List<Song> loaded = new List<Song>();
        try
        {
            if (File.Exists(FilePath))
                using (var reader = File.OpenRead(FilePath))
                    loaded = (List<Song>)new XmlSerializer(typeof(List<Song>)).Deserialize(reader);
        }
        catch (Exception ex)
        {
            logger.Log(LogLevel.Error, ex);
        }
        Use(loaded);
    }

    /// <summary>
    /// Saves the list.
    /// </summary>
    public static void Save()
    {
        Directory.CreateDirectory(AppPaths.GetDataFolder());
        using (var writer = File.Create(FilePath))
            new XmlSerializer(typeof(List<Song>)).Serialize(writer, songs ?? new List<Song>());
    }

    public static List<Song> GetSongs()
    {
        return songs;
    }

    public static bool Contains(string id)
    {
        return ids.Contains(id);
    }

    /// <summary>
    /// Adds a song through the BindingSource, so a grid bound to the list shows it.
    /// </summary>
    public static void Add(Song song)
    {
        GetBindingSource().Add(song);
        ids.Add(song.id);
    }

    public static void SetStarred(Starred list)
    {
        starred = list.song ?? new List<Song>();
    }

    public static void SetBindingSource(BindingSource bindingSource)
    {
        source = bindingSource;
    }

    public static BindingSource GetBindingSource()
    {
        if (source == null)
            source = new BindingSource {DataSource = songs};
        return source;
    }

    /// <summary>
    /// Starts an empty list for a new download and shows it.
    /// </summary>
    public static void StartDownload()
    {
        Use(new List<Song>());
        GetBindingSource().DataSource = songs;
    }

    /// <summary>
    /// Puts the downloaded list in order: artist, album, title.
    /// </summary>
    public static void Sort()
    {
        songs.Sort((a, b) => string.Compare(a.artist + "\u0001" + a.album + "\u0001" + a.title,
                                             b.artist + "\u0001" + b.album + "\u0001" + b.title, StringComparison.CurrentCultureIgnoreCase));
    }

    /// <summary>
    /// The starred songs (the navigator's network playlist).
    /// </summary>
    public static List<Song> GetStarred()
    {
        return starred;
    }

    private static void Use(List<Song> list)
    {
        songs = list;
        ids = new HashSet<string>(list.Select(song => song.id));
    }
}
