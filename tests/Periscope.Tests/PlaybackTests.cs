using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Periscope.Properties;
using Xunit;

/// <summary>
/// Runs the stand-in music server (stubs/MusicServer) with two 2-second songs, signs in to it, and
/// points the program's data folder (ApplicationData) at a fresh folder for the tests.
/// </summary>
public sealed class PlaybackServer : IDisposable
{
    /// <summary>
    /// Started once as an xUnit collection fixture and shared by every test in PlaybackTests.
    /// </summary>
    private readonly Process server;
    private readonly string configHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
    public readonly string Root = Path.Combine(Path.GetTempPath(), "periscope-playback-" + Guid.NewGuid().ToString("N"));
    public readonly Song First = new Song { id = "s1", title = "One", artist = "Tester", album = "Short", duration = 2, size = 32000, coverArt = "c1" };
    public readonly Song Second = new Song { id = "s2", title = "Two", artist = "Tester", album = "Short", duration = 2, size = 32000, coverArt = "c1" };

    public PlaybackServer()
    {
        Directory.CreateDirectory(Root);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
        // User t may download and use the remote player. Each song is 2 s and 32000 bytes, so one
        // second is 16000 bytes.
        File.WriteAllText(Path.Combine(Root, "library.xml"), "<library version='1.0.0.0'><users><user name='t' password='t' download='true' remote='true'/></users><songs>" +
            "<song id='s1' title='One' artist='Tester' album='Short' genre='G' camelot='1A' duration='2' size='32000' coverArt='c1'/>" +
            "<song id='s2' title='Two' artist='Tester' album='Short' genre='G' camelot='1A' duration='2' size='32000' coverArt='c1'/>" +
            "</songs><playlists/><starred/></library>");
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        string exe = AppDomain.CurrentDomain.BaseDirectory;
        // TrimEnd matters: GetDirectoryName of a path ending in '/' returns that same folder, so
        // the loop would never move up.
        while (!File.Exists(Path.Combine(exe, "stubs/MusicServer/bin/Debug/MusicServer.exe")))
            exe = Path.GetDirectoryName(exe.TrimEnd('/'));
        server = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" {1} \"{2}\"", Path.Combine(exe, "stubs/MusicServer/bin/Debug/MusicServer.exe"), port, Root))
        { UseShellExecute = false, RedirectStandardOutput = true });
        server.StandardOutput.ReadLine();
        Settings.Default.Server = "127.0.0.1:" + port;
        Settings.Default.User = "t";
        Settings.Default.Password = "t";
        AppPaths.CreateFolders();
        Assert.True(AuthClient.Login());
    }

    public string Log()
    {
        using (WebClient client = new WebClient())
            return client.DownloadString("http://" + Settings.Default.Server + "/log");
    }

    /// <summary>
    /// Runs the message loop until done holds or 15 s pass; a timeout fails nothing by itself, so
    /// callers assert afterwards.
    /// </summary>
    public static void Pump(Func<bool> done)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (!done() && watch.ElapsedMilliseconds < 15000)
        {
            Application.DoEvents();
            Thread.Sleep(10);
        }
    }

    public void Dispose()
    {
        server.Kill();
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", configHome);
        Directory.Delete(Root, true);
    }
}

/// <summary>
/// Tests in one collection run one after another, which the static SongCache and settings depend
/// on.
/// </summary>
[CollectionDefinition("PlaybackServer")]
public sealed class PlaybackServerCollection : ICollectionFixture<PlaybackServer>
{
}

[Collection("PlaybackServer")]
public class PlaybackTests
{
    private readonly PlaybackServer server;

    public PlaybackTests(PlaybackServer server)
    {
        this.server = server;
        // xUnit builds a new instance for each test, so the cache settings are read again before
        // every test.
        SongCache.LoadSettings();
    }

    private static Song Cached(string id, long size)
    {
        Song song = new Song { id = id, size = size };
        SongCache.AddSong(song);
        // The pause gives songs added one after another distinct times for the cleanup policy to
        // order them by.
        Thread.Sleep(15);
        return song;
    }

    [Fact]
    public void APlayedSongEndsByItselfAndAsksForTheNextOne()
    {
        // With the cache off, the song is streamed from the server.
        SongCache.SetEnabled(false);
        PlaybackBar bar = new PlaybackBar();
        bar.InitializeEngine(false);
        List<string> skips = new List<string>();
        bar.AddTrackSkipHandler((song, direction) => skips.Add(song.id + " " + direction));
        bar.PlaySong(server.First);
        Assert.Same(server.First, PlaybackBar.GetCurrentSong());
        PlaybackServer.Pump(() => skips.Count > 0);
        bar.Shutdown();
        Assert.Equal(new[] { "s1 Next" }, skips);
        // At least half of the 2-second song must have played before the skip.
        Assert.True(bar.GetPlaybackSeconds() >= 1.0);
    }

    [Fact]
    public void AStreamedSongIsWrittenToTheCacheAndRegistered()
    {
        SongCache.SetEnabled(true);
        SongCache.SetCapacityMegabytes(10);
        PlaybackBar bar = new PlaybackBar();
        bar.InitializeEngine(false);
        bar.PlaySong(server.Second);
        PlaybackServer.Pump(() => SongCache.IsSongAvailable(server.Second, true));
        string path;
        Assert.True(SongCache.TryGetFilePath(server.Second, out path));
        // The cached file must be whole: 32000 bytes.
        Assert.Equal(server.Second.size, new FileInfo(path).Length);
        // Closed while the downloaded song still plays: the whole file stays cached.
        bar.Shutdown();
        Assert.True(SongCache.IsCached(server.Second));
    }

    [Fact]
    public void AStreamThatStallsWhileBufferingIsNotTakenForItsEnd()
    {
        SongCache.SetEnabled(false);
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        string address = "127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        HttpListener slow = new HttpListener();
        slow.Prefixes.Add("http://" + address + "/");
        slow.Start();
        // One second of the song, then nothing for two seconds, then the second second.
        System.Threading.Tasks.Task.Run(() =>
        {
            HttpListenerContext context = slow.GetContext();
            context.Response.SendChunked = true;
            // 16000 bytes is one second of a test song.
            context.Response.OutputStream.Write(new byte[16000], 0, 16000);
            context.Response.OutputStream.Flush();
            Thread.Sleep(2000);
            context.Response.OutputStream.Write(new byte[16000], 0, 16000);
            context.Response.Close();
        });
        string saved = Settings.Default.Server;
        Settings.Default.Server = address;
        PlaybackBar bar = new PlaybackBar();
        bar.InitializeEngine(false);
        Stopwatch played = Stopwatch.StartNew();
        bar.AddTrackSkipHandler((song, direction) => played.Stop());
        try
        {
            bar.PlaySong(server.First);
            PlaybackServer.Pump(() => !played.IsRunning);
            // Taking the stall for the end would ask for the next song after about 1 s, below the
            // 1800 ms floor.
            Assert.InRange(played.ElapsedMilliseconds, 1800, 4000);
        }
        finally
        {
            bar.Shutdown();
            Settings.Default.Server = saved;
            slow.Close();
        }
    }

    [Theory]
    [InlineData(0, "lru-a")]
    [InlineData(1, "lru-b")]
    public void AFullCacheEvictsBySongPolicy(int policy, string evicted)
    {
        string text;
        // The cache is shared by the tests in this collection, so songs left by earlier tests are
        // cleared first.
        SongCache.TryClearAll(out text);
        SongCache.LoadSettings();
        SongCache.SetEnabled(true);
        // Two 400000-byte songs fit in 1 MB, a third does not.
        SongCache.SetCapacityMegabytes(1);
        SongCache.SetCleanupPolicy((SongCache.CleanupPolicy)policy);
        Song a = Cached("lru-a", 400000), b = Cached("lru-b", 400000);
        // With a touched after b was added, eviction by add order drops a and eviction by last
        // play drops b.
        SongCache.TouchSong(a);
        Song c = Cached("lru-c", 400000);
        List<string> ids;
        Assert.True(SongCache.TryGetSongIds(out ids));
        Assert.Equal(2, ids.Count);
        Assert.DoesNotContain(evicted, ids);
        Assert.True(SongCache.IsCached(c));
    }

    [Fact]
    public void ASongLargerThanTheRoomLeftEvictsAsManySongsAsItNeeds()
    {
        SongCache.SetEnabled(true);
        SongCache.SetCapacityMegabytes(1);
        SongCache.SetCleanupPolicy(SongCache.CleanupPolicy.OldestAdded);
        Song a = Cached("cap-a", 300000), b = Cached("cap-b", 300000);
        // 300000 + 300000 + 1000000 exceeds 1 MB, so both small songs must go to make room.
        Song big = Cached("cap-big", 1000000);
        List<string> ids;
        SongCache.TryGetSongIds(out ids);
        Assert.Equal(new[] { "cap-big" }, ids);
    }

    [Fact]
    public void ClearAllDeletesTheFilesTheEntriesAndTheSavedList()
    {
        SongCache.SetEnabled(true);
        SongCache.SetCapacityMegabytes(10);
        Song song = Cached("clear-a", 1000);
        string path;
        Assert.True(SongCache.TryGetFilePath(song, out path));
        // Cached only registers the entry; the file is written here so that clearing must delete a
        // real file.
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, new byte[1000]);
        SongCache.SaveSettings();
        bool cleared = false;
        SongCache.CacheClearedHandler handler = () => cleared = true;
        SongCache.AddCacheClearedHandler(handler);
        string error;
        Assert.True(SongCache.TryClearAll(out error));
        SongCache.RemoveCacheClearedHandler(handler);
        Assert.True(cleared);
        Assert.False(SongCache.IsCached(song));
        Assert.False(File.Exists(path));
        Assert.False(File.Exists(Path.Combine(AppPaths.GetDataFolder(), "cachesongs.xml")));
    }

    [Fact]
    public void TheCacheListIsSavedToCachesongsXmlAndLoadedBack()
    {
        SongCache.SetEnabled(true);
        SongCache.SetCapacityMegabytes(10);
        SongCache.SetCleanupPolicy(SongCache.CleanupPolicy.LeastRecentlyPlayed);
        Song song = Cached("saved-a", 1000);
        SongCache.SaveSettings();
        Assert.True(File.Exists(Path.Combine(AppPaths.GetDataFolder(), "cachesongs.xml")));
        // The policy is changed before loading, so the assert below shows that LoadSettings
        // restored the saved one.
        SongCache.SetCleanupPolicy(SongCache.CleanupPolicy.OldestAdded);
        SongCache.LoadSettings();
        Assert.True(SongCache.IsCached(song));
        Assert.True(SongCache.IsEnabled());
        Assert.Equal(SongCache.CleanupPolicy.LeastRecentlyPlayed, SongCache.GetCleanupPolicy());
    }
}
