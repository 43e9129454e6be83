using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NLog;

/// <summary>
/// The covers of the library's songs, kept in the data folder (covers) once fetched from the server.
/// </summary>
public static class LibraryService
{
    private static readonly Logger logger = LogManager.GetLogger("LibraryService");

    private static string Folder
    {
        get { return Path.Combine(AppPaths.GetDataFolder(), "covers"); }
    }

    /// <summary>
    /// Makes the covers folder ready.
    /// </summary>
    public static void PrepareFolder()
    {
        Directory.CreateDirectory(Folder);
    }

    /// <summary>
    /// Fetches, in the background, the covers of these songs that are not kept yet.
    /// </summary>
    public static void FetchCovers(List<Song> songs)
    {
        List<Song> missing = songs.Where(song => song.coverArt != null).GroupBy(song => song.coverArt)
                                  .Select(group => group.First()).Where(song => !File.Exists(FilePath(song))).ToList();
        Task.Factory.StartNew(() =>
        {
            foreach (Song song in missing)
                Fetch(song);
        });
    }

    /// <summary>
    /// Forgets the kept covers (the library is being loaded again).
    /// </summary>
    public static void ClearCovers()
    {
        foreach (string file in Directory.GetFiles(Folder))
            File.Delete(file);
    }

    /// <summary>
    /// The song's cover, from the folder or else from the server; null when it has none.
    /// </summary>
    internal static Image Cover(Song song)
    {
        if (song.coverArt == null)
            return null;
        byte[] bytes = File.Exists(FilePath(song)) ? File.ReadAllBytes(FilePath(song)) : Fetch(song);
        return bytes == null ? null : Image.FromStream(new MemoryStream(bytes));
    }

    private static byte[] Fetch(Song song)
    {
        byte[] bytes = AuthClient.GetCover(song);
        try
        {
            if (bytes != null)
                File.WriteAllBytes(FilePath(song), bytes);
        }
        catch (Exception ex)
        {
            logger.Log(LogLevel.Error, ex);
        }
        return bytes;
    }

    private static string FilePath(Song song)
    {
        return Path.Combine(Folder, string.Concat(song.coverArt.Select(c => char.IsLetterOrDigit(c) ? c : '_')) + ".png");
    }
}
