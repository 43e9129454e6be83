using System;
using System.IO;

/// <summary>
/// The program's folders under the user's application data: the data folder (settings lists,
/// library, playlists) and the song cache inside it.
/// </summary>
public static class AppPaths
{
    /// <summary>
    /// Creates the data and cache folders when missing and returns the data folder.
    /// </summary>
    public static string CreateFolders()
    {
        Directory.CreateDirectory(GetCacheFolder());
        return GetDataFolder();
    }

    public static string GetDataFolder()
    {
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Periscope");
    }

    public static string GetCacheFolder()
    {
        return Path.Combine(GetDataFolder(), "cache");
    }
}
