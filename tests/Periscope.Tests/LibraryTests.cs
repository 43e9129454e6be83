using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Drawing;
using System.Windows.Forms;
using Periscope;
using DevExpress.Data;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using Periscope.Properties;
using Xunit;

/// <summary>
/// The music client's library side against the stand-in music server, which each test starts on a
/// copy of its data folder; the program's data folder is a temporary one.
/// </summary>
public sealed class LibraryTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own folder, so the server data and settings of one test never
    /// reach the next; Dispose deletes it.
    /// </summary>
    private readonly string home = Path.Combine(Path.GetTempPath(), "periscope-library-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Kept so Dispose can put the variable back. Under Mono, ApplicationData follows
    /// XDG_CONFIG_HOME, which is how the program's data folder is moved into the temporary one.
    /// </summary>
    private readonly string configHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
    private readonly Process server;
    private readonly string address;
    private readonly List<Error> refusals = new List<Error>();

    public LibraryTests()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
        string root = AppDomain.CurrentDomain.BaseDirectory;
        // Walk up from the test binaries to the folder holding Periscope.slnx, which the stub
        // paths below are relative to.
        while (!File.Exists(Path.Combine(root, "Periscope.slnx")))
            root = Path.GetDirectoryName(root);
        string data = Path.Combine(home, "server");
        Directory.CreateDirectory(data);
        // The server works on a copy, so renames and deletes made by a test leave the checked-in
        // library untouched.
        File.Copy(Path.Combine(root, "stubs", "MusicServer", "data", "library.xml"), Path.Combine(data, "library.xml"));
        // Port 0 lets the system pick a free port, which is read and released again for the server
        // to bind.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        server = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" {1} \"{2}\"",
            Path.Combine(root, "stubs", "MusicServer", "bin", "Debug", "MusicServer.exe"), port, data))
            {UseShellExecute = false, RedirectStandardOutput = true});
        // The server's first output line is taken as its ready signal; requests sent before it
        // could find no listener.
        server.StandardOutput.ReadLine();
        address = string.Format("http://127.0.0.1:{0}/", port);
        // On a machine's first start the main window upgrades the saved settings, which reloads
        // them over the server set here; the tests start as a later start does.
        Settings.Default.updateRequired = false;
        Settings.Default.Server = address;
        Settings.Default.User = "demo";
        Settings.Default.Password = "demo";
        // AuthClient.ErrorReceived is static, so the handler must be removed in Dispose, or a
        // finished test's list would keep collecting.
        AuthClient.ErrorReceived += refusals.Add;
    }

    public void Dispose()
    {
        AuthClient.ErrorReceived -= refusals.Add;
        server.Kill();
        server.Dispose();
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", configHome);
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
        // A wrong password must fail without signing in and report exactly one error.
        Assert.False(AuthClient.Login());
        Assert.False(AppEvents.IsSignedIn());
        Assert.Single(refusals);

        Settings.Default.Password = "demo";
        using (var form = new MainForm())
        {
            try
            {
                // Reading Handle creates the native window without showing the form.
                Assert.NotEqual(IntPtr.Zero, form.Handle);
                StartTests.Call(form, "MainFormLoad", form, EventArgs.Empty);
                // Pump returns after 15 s even if the condition never holds; the asserts after it
                // then fail.
                PlaybackServer.Pump(AppEvents.IsSignedIn);
                StartTests.Call(form, "RefreshLibrary", false);
                // The refresh item is enabled again once the refresh has finished.
                PlaybackServer.Pump(() => (bool) StartTests.Get(StartTests.Get(form, "refreshItem"), "Enabled"));
                var view = (GridView) StartTests.Get(StartTests.Get(form, "libraryView"), "view");
                // library.xml holds 12 songs, and the first two rows must come in this order.
                Assert.Equal(12, view.DataRowCount);
                Assert.Equal(new[] {"Lantern Walk", "Morning Tide"}, new[] {0, 1}.Select(row => ((Song) view.GetRow(row)).title));
            }
            finally
            {
                StartTests.Unhook(form);
            }
        }
    }

    [Fact]
    public void NetworkPlaylistsAreMarkedByOwnerCopiedRenamedAndDeleted()
    {
        Assert.True(AuthClient.Login());
        DownloadStore.StartDownload();
        AuthClient.GetSongs().ForEach(DownloadStore.Add);
        using (var navigator = new PlaylistNavigator())
        {
            try
            {
                StartTests.Call(navigator, "UserView_Load", navigator, EventArgs.Empty);
                AppEvents.ReloadPlaylists();
                // Playlist 000001 belongs to the signed-in user and stays writable; 000002 belongs
                // to someone else and is read-only.
                AlbumSelection own = PlaylistStore.Get("000001"), others = PlaylistStore.Get("000002");
                Assert.False(own.IsReadOnly());
                Assert.True(others.IsReadOnly());

                // The copy takes the next free id, 000003, and holds only the first song of the
                // own playlist, song 4.
                AppEvents.CopyToNetwork("Fresh", own.GetOrderedSongs().Take(1).ToList()).Wait();
                Assert.Equal(new[] {"4"}, PlaylistStore.Get("000003").GetOrderedSongs().Select(song => song.id));
                // A local copy of another user's playlist keeps its name and song order.
                AppEvents.CopyToLocal("000002", others.GetOrderedSongs());
                AlbumSelection copy = PlaylistStore.GetAll(AlbumSelection.PlaylistKind.Local).Single();
                Assert.Equal("Anna's Quiet Hours", copy.GetName());
                Assert.Equal(new[] {"1", "3", "9"}, copy.GetOrderedSongs().Select(song => song.id));

                Assert.True(AuthClient.RenamePlaylist("000001", "Renamed"));
                Assert.Contains("Renamed", AuthClient.GetPlaylists().Select(playlist => playlist.name));
                Assert.True(PlaylistStore.Delete(own));
                Assert.Null(PlaylistStore.Get("000001"));
            }
            finally
            {
                StartTests.Unhook(navigator);
                // PlaylistStore is static, so the playlists added here are removed for the tests
                // after this one.
                PlaylistStore.RemoveAll(AlbumSelection.PlaylistKind.Share);
                PlaylistStore.RemoveAll(AlbumSelection.PlaylistKind.Local);
            }
        }
    }

    [Fact]
    public void RemotePlayerAndScrobblesReachTheServer()
    {
        Assert.True(AuthClient.Login());
        var song = new Song {id = "3", coverArt = "al-1"};
        Song scrobbled = null;
        AppEvents.Subscribe(new AppEvents.SongScrobbledHandler(s => scrobbled = s));
        // The demo user must be allowed both downloads and the remote player.
        Assert.True(AppEvents.IsAllowed(AppEvents.PlayerEventKind.Download, AppEvents.PlayerEventKind.Remote));

        Assert.True(AuthClient.RemotePlay("3"));
        AuthClient.SetRemoteGain(0.5f);
        AuthClient.SendRemoteCommand(QueueCommand.stop);
        AppEvents.Scrobble(song).Wait();
        string url;
        Assert.True(AuthClient.TryGetStreamUrl("3", 2, out url));
        using (var client = new WebClient())
            Assert.NotEmpty(client.DownloadData(url));

        Assert.Same(song, scrobbled);
        string log = ServerLog();
        // The server log records each remote command it received.
        Assert.Contains("gain 0.5", log);
        Assert.Contains("stop", log);
        Assert.NotNull(LibraryService.Cover(song));
    }

    [Fact]
    public void TheViewFiltersBySearchTypeAndPlaysOnAmongTheShownRows()
    {
        List<Song> songs = new[] {"Jazz", "Folk", "jazz", "Ambient"}.Select((genre, i) => new Song {id = i.ToString(), genre = genre}).ToList();
        using (var view = new LibraryView())
        {
            view.Bind(new System.Windows.Forms.BindingSource {DataSource = songs});
            // The genre search ignores case: "JAZZ" shows "Jazz" and "jazz" only, and there is no
            // next row after the last one shown.
            view.Filter("JAZZ", SearchPanel.SearchMode.Genre);
            Song next;
            Assert.True(view.TryChooseNext(null, false, PlaybackBar.TrackDirection.Next, 0, out next));
            Assert.Same(songs[0], next);
            Assert.True(view.TryChooseNext(next, false, PlaybackBar.TrackDirection.Next, 0, out next));
            Assert.Same(songs[2], next);
            Assert.False(view.TryChooseNext(next, false, PlaybackBar.TrackDirection.Next, 0, out next));

            // A blank search shows all rows again, so the row after songs[2] is songs[3].
            view.Filter(" ", SearchPanel.SearchMode.Genre);
            Assert.True(view.TryChooseNext(songs[2], false, PlaybackBar.TrackDirection.Next, 0, out next));
            Assert.Same(songs[3], next);
        }
        // The search box's left button clears the text.
        using (var search = new SearchPanel())
        {
            var edit = (ButtonEdit) StartTests.Get(search, "searchEdit");
            edit.Text = "jazz";
            StartTests.Call(edit.Controls.OfType<SimpleButton>().Single(button => button.Dock == DockStyle.Left), "OnClick", EventArgs.Empty);
            Assert.Equal(string.Empty, edit.Text);
        }
    }

    [Fact]
    public void DroppedRowsLandInTheirOrderBelowTheTargetRowOrAtTheEnd()
    {
        List<Song> songs = "ABCDE".Select(id => new Song {id = id.ToString()}).ToList();
        // The current selection is shared state; it is put back at the end.
        AlbumSelection shown = SharedState.GetCurrent();
        SharedState.SetCurrent(new AlbumSelection(songs));
        using (var form = new Form {Width = 900, Height = 700})
        using (var view = new LibraryView {Dock = DockStyle.Fill})
        {
            form.Controls.Add(view);
            // The form is shown so the grid has a layout; the cell and row rectangles used for the
            // drop points depend on it.
            form.Show();
            view.Bind(new BindingSource {DataSource = new List<Song>()});
            view.ShowCurrentPlaylist();
            var grid = (GridControl) StartTests.Get(view, "grid");
            var rows = (GridView) StartTests.Get(view, "view");
            Func<string> order = () => string.Concat(Enumerable.Range(0, rows.DataRowCount).Select(row => ((Song) rows.GetRow(row)).id));
            Action<string, Point> drop = (ids, point) =>
            {
                // The hit info names a cell of row 0 as the drag's source and carries the dragged
                // songs in the order given.
                var hit = new CustomHitInfo(rows.CalcHitInfo(grid.GetCellDisplayRectangle(1, 0, false).Location + new Size(5, 5)))
                    {SelectedSongs = ids.Select(id => songs.Single(song => song.id == id.ToString())).ToArray()};
                Point screen = grid.PointToScreen(point);
                StartTests.Call(StartTests.Get(view, "controller"), "OnDragDrop", grid,
                    new DragEventArgs(new DataObject(hit), 0, screen.X, screen.Y, DragDropEffects.All, DragDropEffects.Move));
            };
            Func<int, Point> onRow = row => grid.GetCellDisplayRectangle(1, row, false).Location + new Size(5, 5);

            // ABCDE without A and B is CDE; they land below row 3 (D), giving CDABE.
            drop("AB", onRow(3));
            Assert.Equal("CDABE", order());
            // A point below the last row appends: CDABE without D and A is CBE, then D and A in
            // drop order, giving CBEDA.
            drop("DA", new Point(5, grid.GetRowDisplayRectangle(4, false).Bottom + 20));
            Assert.Equal("CBEDA", order());
            rows.ClearSorting();
            // Sorted descending, CBEDA shows as ADEBC; E dropped on the last shown row (C) lands
            // below it, giving ADBCE in the shown order.
            rows.SortInfo.Add((DevExpress.XtraGrid.Columns.GridColumn) StartTests.Get(view, "orderColumn"), ColumnSortOrder.Descending);
            drop("E", onRow(4));
            Assert.Equal("ADBCE", order());
        }
        SharedState.SetCurrent(shown);
    }

    [Fact]
    public void StoresSaveAndLoadTheLibraryAndLocalPlaylistsInTheUsersOrder()
    {
        DownloadStore.StartDownload();
        DownloadStore.Add(new Song {id = "7", title = "Paper Kites", duration = 22, size = 352000});
        DownloadStore.Add(new Song {id = "8", title = "Orchard Road"});
        DownloadStore.Save();
        var playlist = new AlbumSelection(AlbumSelection.PlaylistKind.Local);
        playlist.SetName("Evening");
        DownloadStore.GetSongs().ForEach(playlist.Add);
        // A lower order value puts song 8 ahead of song 7 once the playlist is loaded back.
        playlist.OrderValues["8"] = 0.5m;
        PlaylistStore.Put(playlist.GetId(), playlist);
        PlaylistStore.Save();
        // The in-memory library and local playlists are reset, so the asserts below check only
        // what was saved and loaded.
        DownloadStore.StartDownload();
        PlaylistStore.RemoveAll(AlbumSelection.PlaylistKind.Local);

        DownloadStore.Load();
        PlaylistStore.Load();
        var announced = new List<string>();
        PlaylistStore.AddUpdateCallback(new PlaylistStore.PlaylistUpdateCallback((id, caption) => announced.Add(caption)));
        PlaylistStore.AnnounceLocalPlaylists();

        Assert.Equal(new[] {"7", "8"}, DownloadStore.GetSongs().Select(song => song.id));
        // The size must survive the save and load.
        Assert.Equal(352000, DownloadStore.GetSongs()[0].size);
        Assert.True(DownloadStore.Contains("8"));
        AlbumSelection loaded = PlaylistStore.Get(playlist.GetId());
        Assert.Equal("Evening", loaded.GetName());
        Assert.Equal(new[] {"8", "7"}, loaded.GetOrderedSongs().Select(song => song.id));
        // Only the one local playlist is announced, by its name.
        Assert.Equal(new[] {"Evening"}, announced);
        PlaylistStore.RemoveAll(AlbumSelection.PlaylistKind.Local);
    }
}
