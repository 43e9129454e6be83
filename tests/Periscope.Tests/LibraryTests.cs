using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Periscope;
using Periscope.Properties;
using Xunit;

/// <summary>
/// The music client's library side against the stand-in music server, which each test starts on a
/// copy of its data folder; the program's data folder is a temporary one.
/// </summary>
public sealed class LibraryTests : IDisposable
{
    private readonly string home = Path.Combine(Path.GetTempPath(), "periscope-library-" + Guid.NewGuid().ToString("N"));
    private readonly Process server;
    private readonly string address;
    private readonly List<Error> refusals = new List<Error>();

    public LibraryTests()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
        string root = AppDomain.CurrentDomain.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "Periscope.slnx")))
            root = Path.GetDirectoryName(root);
        string data = Path.Combine(home, "server");
        Directory.CreateDirectory(data);
        File.Copy(Path.Combine(root, "stubs", "MusicServer", "data", "library.xml"), Path.Combine(data, "library.xml"));
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        server = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" {1} \"{2}\"",
            Path.Combine(root, "stubs", "MusicServer", "bin", "Debug", "MusicServer.exe"), port, data))
            {UseShellExecute = false, RedirectStandardOutput = true});
        server.StandardOutput.ReadLine();
        address = string.Format("http://127.0.0.1:{0}/", port);
        Settings.Default.Server = address;
        Settings.Default.User = "demo";
        Settings.Default.Password = "demo";
        AuthClient.hb += refusals.Add;
    }

    public void Dispose()
    {
        AuthClient.hb -= refusals.Add;
        server.Kill();
        server.Dispose();
        Directory.Delete(home, true);
    }

    private string ServerLog()
    {
        using (var client = new WebClient())
            return client.DownloadString(address + "log");
    }

    [Fact]
    public void LoginThenRefreshLoadsTheLibraryInOrder()
    {
        Settings.Default.Password = "wrong";
        Assert.False(AuthClient.ano());
        Assert.False(AppEvents.ani());
        Assert.Equal("Wrong username or password.", refusals.Single().message);

        Settings.Default.Password = "demo";
        Assert.True(AuthClient.ano());
        bool loaded = false;
        AppEvents.bg downloaded = song => { if (!DownloadStore.jr(song.id)) DownloadStore.jr(song); };
        AppEvents.bf done = () => loaded = true;
        AppEvents.gr(downloaded);
        AppEvents.gr(done);
        DownloadStore.any();
        AppEvents.gt().Wait();
        AppEvents.gs(downloaded);
        AppEvents.gs(done);
        DownloadStore.js();

        Assert.True(loaded);
        Assert.Equal(12, DownloadStore.jr().Count);
        Assert.Equal(new[] {"Lantern Walk", "Morning Tide"}, DownloadStore.jr().Take(2).Select(song => song.title));
        Assert.Equal(DownloadStore.jr().Count, DownloadStore.anx().Count);
    }

    [Fact]
    public void NetworkPlaylistsAreChangedOnTheServerOnlyByTheirOwner()
    {
        Assert.True(AuthClient.ano());
        var received = new List<PlaylistWithSongs>();
        AppEvents.gr(new AppEvents.RefreshCallback(received.Add));
        AppEvents.gu();
        Assert.Equal(new[] {"demo", "anna"}, received.Select(playlist => playlist.owner));
        foreach (PlaylistWithSongs playlist in received)
        {
            var stored = new AlbumSelection(AlbumSelection.PlaylistKind.Share, playlist.id);
            stored.kz(playlist.name);
            foreach (Song song in playlist.entry)
                stored.ky(song);
            PlaylistStore.wu(playlist.id, stored);
        }
        AlbumSelection own = PlaylistStore.wu("000001"), others = PlaylistStore.wu("000002");

        Assert.False(PlaylistStore.apr(others));
        Assert.Contains("anna", refusals.Single().message);
        Assert.False(AuthClient.hj("000002", "Mine now"));
        Assert.NotNull(PlaylistStore.wu("000002"));

        PlaylistStore.wu(others.aor(), own, false);
        Assert.True(AuthClient.hj("000001", "Renamed"));
        AppEvents.gr("Fresh", own.aot().Take(1).ToList()).Wait();
        AppEvents.gs("000002", others.aot());
        received.Clear();
        AppEvents.gu();
        Assert.Equal(new[] {"4", "10", "7", "1", "3", "9"}, received[0].entry.Select(song => song.id));
        Assert.Equal(new[] {"Renamed", "Anna's Quiet Hours", "Fresh"}, received.Select(playlist => playlist.name));

        AlbumSelection copy = PlaylistStore.wu(AlbumSelection.PlaylistKind.Local).Single();
        Assert.Equal("Anna's Quiet Hours", copy.kz());
        Assert.Equal(new[] {"1", "3", "9"}, copy.aot().Select(song => song.id));
        Assert.True(PlaylistStore.apr(own));
        Assert.Null(PlaylistStore.wu("000001"));
        PlaylistStore.apw(AlbumSelection.PlaylistKind.Share);
        PlaylistStore.apw(AlbumSelection.PlaylistKind.Local);
    }

    [Fact]
    public void RemotePlayerAndScrobblesReachTheServer()
    {
        Assert.True(AuthClient.ano());
        var song = new Song {id = "3", coverArt = "al-1"};
        Song scrobbled = null;
        AppEvents.gr(new AppEvents.be(s => scrobbled = s));
        Assert.True(AppEvents.gr(AppEvents.PlayerEventKind.Download, AppEvents.PlayerEventKind.Remote));

        Assert.True(AuthClient.hk("3"));
        AuthClient.hj(0.5f);
        AuthClient.hj(QueueCommand.stop);
        AppEvents.gt(song).Wait();
        string url;
        Assert.True(AuthClient.hj("3", 2, out url));
        using (var client = new WebClient())
            Assert.Equal((18 - 2) * 16000, client.DownloadData(url).Length);

        Assert.Same(song, scrobbled);
        Assert.Equal("remote play 3\nremote gain 0.5\nremote stop\nscrobble demo 3", ServerLog());
        Assert.NotNull(LibraryService.Cover(song));
    }

    [Fact]
    public void NextAndPreviousFollowTheRowsAndShuffleNeverRepeats()
    {
        List<Song> rows = Enumerable.Range(1, 4).Select(i => new Song {id = i.ToString()}).ToList();
        var random = new Random(1);
        Func<Song, PlaybackBar.TrackDirection, double, bool, Song> choose =
            (song, direction, seconds, shuffle) => LibraryView.Choose(rows, song, shuffle, direction, seconds, random);

        Assert.Same(rows[2], choose(rows[1], PlaybackBar.TrackDirection.Next, 0, false));
        Assert.Null(choose(rows[3], PlaybackBar.TrackDirection.Next, 0, false));
        Assert.Same(rows[0], choose(null, PlaybackBar.TrackDirection.Next, 0, false));
        Assert.Same(rows[0], choose(new Song {id = "x"}, PlaybackBar.TrackDirection.Next, 0, false));
        Assert.Same(rows[1], choose(rows[2], PlaybackBar.TrackDirection.Prev, 1, false));
        Assert.Same(rows[2], choose(rows[2], PlaybackBar.TrackDirection.Prev, 10, false));
        Assert.Same(rows[0], choose(rows[0], PlaybackBar.TrackDirection.Prev, 0, false));
        Assert.Null(LibraryView.Choose(new List<Song>(), rows[0], false, PlaybackBar.TrackDirection.Next, 0, random));
        List<Song> picks = Enumerable.Range(0, 60).Select(i => choose(rows[1], PlaybackBar.TrackDirection.Next, 0, true)).ToList();
        Assert.DoesNotContain(rows[1], picks);
        Assert.Equal(3, picks.Distinct().Count());
    }

    [Fact]
    public void TheViewFiltersBySearchTypeAndPlaysOnAmongTheShownRows()
    {
        List<Song> songs = new[] {"Jazz", "Folk", "jazz", "Ambient"}.Select((genre, i) => new Song {id = i.ToString(), genre = genre}).ToList();
        using (var view = new LibraryView())
        {
            view.ahg(new System.Windows.Forms.BindingSource {DataSource = songs});
            view.ahh("JAZZ", SearchPanel.SearchMode.Genre);
            Song next;
            Assert.True(view.ahg(null, false, PlaybackBar.TrackDirection.Next, 0, out next));
            Assert.Same(songs[0], next);
            Assert.True(view.ahg(next, false, PlaybackBar.TrackDirection.Next, 0, out next));
            Assert.Same(songs[2], next);
            Assert.False(view.ahg(next, false, PlaybackBar.TrackDirection.Next, 0, out next));

            view.ahh(" ", SearchPanel.SearchMode.Genre);
            Assert.True(view.ahg(songs[2], false, PlaybackBar.TrackDirection.Next, 0, out next));
            Assert.Same(songs[3], next);
        }
    }

    [Fact]
    public void SearchMatchesTheFieldOfItsType()
    {
        var song = new Song {title = "Last Tram", artist = "Southside Five", genre = "Jazz", camelot = "11A"};
        Assert.True(LibraryView.Matches(song, "tram", SearchPanel.SearchMode.Song));
        Assert.False(LibraryView.Matches(song, "jazz", SearchPanel.SearchMode.Song));
        Assert.True(LibraryView.Matches(song, "JAZ", SearchPanel.SearchMode.Genre));
        Assert.True(LibraryView.Matches(song, "side", SearchPanel.SearchMode.Artist));
        Assert.False(LibraryView.Matches(song, "tram", SearchPanel.SearchMode.Artist));
        Assert.True(LibraryView.Matches(song, "11a", SearchPanel.SearchMode.Camelot));
        Assert.False(LibraryView.Matches(song, "1A", SearchPanel.SearchMode.Camelot));
        Assert.True(LibraryView.Matches(song, string.Empty, SearchPanel.SearchMode.Camelot));
    }

    [Fact]
    public void StoresSaveAndLoadTheLibraryAndLocalPlaylistsInTheUsersOrder()
    {
        DownloadStore.any();
        DownloadStore.jr(new Song {id = "7", title = "Paper Kites", duration = 22, size = 352000});
        DownloadStore.jr(new Song {id = "8", title = "Orchard Road"});
        DownloadStore.ju();
        var playlist = new AlbumSelection(AlbumSelection.PlaylistKind.Local);
        playlist.kz("Evening");
        DownloadStore.jr().ForEach(playlist.ky);
        playlist.OrderValues["8"] = 0.5m;
        PlaylistStore.wu(playlist.ky(), playlist);
        PlaylistStore.ww();
        DownloadStore.any();
        PlaylistStore.apw(AlbumSelection.PlaylistKind.Local);

        DownloadStore.jt();
        PlaylistStore.apq();
        var announced = new List<string>();
        PlaylistStore.wu(new PlaylistStore.PlaylistUpdateCallback((id, caption) => announced.Add(caption)));
        PlaylistStore.wx();

        Assert.Equal(new[] {"7", "8"}, DownloadStore.jr().Select(song => song.id));
        Assert.Equal(352000, DownloadStore.jr()[0].size);
        Assert.True(DownloadStore.jr("8"));
        AlbumSelection loaded = PlaylistStore.wu(playlist.ky());
        Assert.Equal("Evening", loaded.kz());
        Assert.Equal(new[] {"8", "7"}, loaded.aot().Select(song => song.id));
        Assert.Equal(new[] {"Evening"}, announced);
        PlaylistStore.apw(AlbumSelection.PlaylistKind.Local);
    }
}
