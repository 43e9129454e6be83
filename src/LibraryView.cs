using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using NLog;
using Periscope.Properties;

namespace Periscope
{
    /// <summary>
    /// The main window's library: the playlist navigator beside the song grid (joined to
    /// SongGridController for the order column and drag and drop), and a bar with the playing
    /// song's cover, a message, the play mode, volume, mute and remote mode.
    /// </summary>
    public sealed class LibraryView : XtraUserControl
    {
        public delegate void PlayRequestedHandler(Song song);
        public delegate void VolumeRequestedHandler(int volume);
        public delegate void MuteRequestedHandler(bool mute);
        public delegate void OffsetRequestedHandler(int offset);
        public delegate void RemoteRequestedHandler(bool remote);

        // Previous within these first seconds of a song goes to the song before; later it starts
        // the song again.
        internal const double RestartSeconds = 3;

        private readonly Logger logger = LogManager.GetLogger("LibraryView");
        /// <summary>
        /// One Random for the view, so shuffle picks made in quick succession do not share a seed.
        /// </summary>
        private readonly Random random = new Random();
        private readonly SongGridController controller;
        private SplitContainer split;
        private PlaylistNavigator navigator;
        private GridControl grid;
        private GridView view;
        private GridColumn orderColumn;
        private GridColumn titleColumn;
        private GridColumn artistColumn;
        private GridColumn albumColumn;
        private GridColumn genreColumn;
        private GridColumn camelotColumn;
        private GridColumn durationColumn;
        private GridColumn availableColumn;
        private Panel bar;
        private PictureBox cover;
        private LabelControl message;
        private ProgressBarControl loading;
        private FlowLayoutPanel tools;
        private LabelControl mode;
        private TrackBarControl volume;
        private CheckEdit mute;
        private CheckEdit remote;
        private Dictionary<string, decimal> orderValues = new Dictionary<string, decimal>();
        private object shownList;
        private BindingSource source;
        private Image coverImage;
        /// <summary>
        /// The cover stays opaque until SetCoverAlpha is called.
        /// </summary>
        private int coverAlpha = 255;
        private bool showingVolume;
        private string filterText = string.Empty;
        private SearchPanel.SearchMode filterMode;
        private PlayRequestedHandler playRequested;
        private VolumeRequestedHandler volumeRequested;
        private MuteRequestedHandler muteRequested;
        private OffsetRequestedHandler offsetRequested;
        private RemoteRequestedHandler remoteRequested;

        public LibraryView()
        {
            InitializeComponent();
            // The controller gets the dictionary by ref; UseOrder passes it again whenever the
            // field is replaced.
            controller = new SongGridController(grid, orderColumn, ref orderValues, null);
            AppEvents.Subscribe(new AppEvents.PlayerEventHandler(OnCover));
        }

        public PlaylistNavigator GetNavigator()
        {
            return navigator;
        }

        public void Subscribe(PlayRequestedHandler handler) { playRequested += handler; }
        public void Subscribe(VolumeRequestedHandler handler) { volumeRequested += handler; }
        public void Subscribe(MuteRequestedHandler handler) { muteRequested += handler; }
        public void Subscribe(OffsetRequestedHandler handler) { offsetRequested += handler; }
        public void Subscribe(RemoteRequestedHandler handler) { remoteRequested += handler; }

        /// <summary>
        /// Binds the grid to the BindingSource whose list the other calls change.
        /// </summary>
        public void Bind(BindingSource bindingSource)
        {
            source = bindingSource;
            source.ListChanged += OnListChanged;
            // The order values are set before the grid gets the source, so the first rows drawn
            // already have them.
            UseOrder(source.DataSource, OrderOf(source.List.Cast<Song>()));
            grid.DataSource = source;
            ShowCount();
        }

        /// <summary>
        /// Shows a plain song list (the library) in list order.
        /// </summary>
        public void ShowSongs(List<Song> songs)
        {
            Show(songs, OrderOf(songs));
        }

        /// <summary>
        /// Values are 1-based list positions, and a repeated id keeps its first position. Ids a, b,
        /// a, c give a=1, b=2, c=3; an empty list gives an empty dictionary.
        /// </summary>
        private static Dictionary<string, decimal> OrderOf(IEnumerable<Song> songs)
        {
            var values = new Dictionary<string, decimal>();
            foreach (Song song in songs)
                if (!values.ContainsKey(song.id))
                    values[song.id] = values.Count + 1;
            return values;
        }

        /// <summary>
        /// Shows the playlist held in SharedState.
        /// </summary>
        public void ShowCurrentPlaylist()
        {
            Show(SharedState.GetCurrent().GetBoundSongs(), SharedState.GetCurrent().OrderValues);
        }

        /// <summary>
        /// UseOrder runs before the DataSource is set. Setting it raises a Reset, and since
        /// shownList already equals the list, OnListChanged keeps the given values instead of
        /// replacing them with list order. Bind must have been called first, or source is null.
        /// </summary>
        private void Show(object list, Dictionary<string, decimal> values)
        {
            UseOrder(list, values);
            source.DataSource = list;
            ShowCount();
        }

        private void UseOrder(object list, Dictionary<string, decimal> values)
        {
            shownList = list;
            orderValues = values;
            // The field now holds a different dictionary than the one the constructor passed by
            // ref, so the controller is handed the new one as well.
            controller.SetRowValues(ref orderValues);
        }

        /// <summary>
        /// A list put in the BindingSource by others (a new download) gets its own order values,
        /// and new songs in the shown list get the next order value.
        /// </summary>
        private void OnListChanged(object sender, ListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.Reset && source.DataSource != shownList)
                UseOrder(source.DataSource, OrderOf(source.List.Cast<Song>()));
            var song = e.ListChangedType == ListChangedType.ItemAdded ? source[e.NewIndex] as Song : null;
            if (song != null && !orderValues.ContainsKey(song.id))
                orderValues[song.id] = orderValues.Count == 0 ? 1 : orderValues.Values.Max() + 1;
        }

        /// <summary>
        /// Selects the song's row, when the song is shown.
        /// </summary>
        public void SelectSong(Song song)
        {
            int index = source.IndexOf(song);
            // A negative handle means there is no row to select.
            int row = index < 0 ? -1 : view.GetRowHandle(index);
            if (row < 0)
                return;
            view.ClearSelection();
            view.FocusedRowHandle = row;
            view.SelectRow(row);
        }

        /// <summary>
        /// Shows the loading marker while the library downloads.
        /// </summary>
        public void SetLoading(bool isLoading)
        {
            loading.Visible = isLoading;
            // Turning loading off keeps the last message.
            message.Text = isLoading ? "Loading the library..." : message.Text;
        }

        /// <summary>
        /// Busy: the navigator and grid take no input.
        /// </summary>
        public void SetBusy(bool busy)
        {
            split.Enabled = !busy;
            Cursor = busy ? Cursors.WaitCursor : Cursors.Default;
            if (!busy)
                ShowCount();
        }

        /// <summary>
        /// Licensed: the song cache runs, so its availability column is shown.
        /// </summary>
        public void ShowAvailableColumn(bool licensed)
        {
            availableColumn.Visible = licensed;
        }

        public void ShowPlaybackMode(PlaybackModes.PlaybackMode playbackMode)
        {
            mode.Text = playbackMode.ToString();
        }

        /// <summary>
        /// Shows the volume (0 to 1000) without asking for a change.
        /// </summary>
        public void ShowVolume(int level)
        {
            // The flag keeps OnVolumeChanged from sending a shown value back as a request. The
            // clamp matches the track bar's 0 to 1000 range.
            showingVolume = true;
            volume.Value = Math.Max(0, Math.Min(1000, level));
            showingVolume = false;
        }

        /// <summary>
        /// Turns mute over, as the mute box does.
        /// </summary>
        public void ToggleMute()
        {
            // Setting Checked raises CheckedChanged, so a mute request is sent just as a click
            // would send one.
            mute.Checked = !mute.Checked;
        }

        /// <summary>
        /// The cover's opacity, 0 (clear) to 255.
        /// </summary>
        public void SetCoverAlpha(int alpha)
        {
            coverAlpha = alpha;
            ShowCover();
        }

        /// <summary>
        /// Filters the grid: blank text shows every song, otherwise the songs whose field for the
        /// search type holds the text.
        /// </summary>
        public void Filter(string text, SearchPanel.SearchMode searchMode)
        {
            // Null becomes empty, and surrounding spaces are dropped before matching.
            filterText = (text ?? string.Empty).Trim();
            filterMode = searchMode;
            // RefreshData runs OnCustomRowFilter again for every row.
            view.RefreshData();
            ShowCount();
        }

        private static bool Matches(Song song, string text, SearchPanel.SearchMode searchMode)
        {
            if (text.Length == 0)
                return true;
            string field;
            switch (searchMode)
            {
                case SearchPanel.SearchMode.Genre:
                    field = song.genre;
                    break;
                case SearchPanel.SearchMode.Artist:
                    field = song.artist;
                    break;
                case SearchPanel.SearchMode.Camelot:
                    // Camelot is an exact, case-insensitive match, not a substring: "8a" matches
                    // "8A", but "8" matches nothing.
                    return string.Equals(song.camelot, text, StringComparison.OrdinalIgnoreCase);
                default:
                    field = song.title;
                    break;
            }
            // A song with a null field never matches.
            return field != null && field.IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0;
        }

        private void OnCustomRowFilter(object sender, RowFilterEventArgs e)
        {
            var song = source[e.ListSourceRow] as Song;
            // Handled stays false here, so the grid's own filtering decides these rows.
            if (song == null || filterText.Length == 0)
                return;
            e.Visible = Matches(song, filterText, filterMode);
            e.Handled = true;
        }

        /// <summary>
        /// Chooses the song after or before this one among the rows as shown; false when there is
        /// none (the end of the list). The chosen song's row is selected.
        /// </summary>
        public bool TryChooseNext(Song song, bool shuffle, PlaybackBar.TrackDirection direction, double seconds, out Song nextSong)
        {
            // DataRowCount and GetRow follow the shown order, sorted and filtered, so hidden rows
            // are never chosen.
            var rows = new List<Song>();
            for (int row = 0; row < view.DataRowCount; row++)
                rows.Add(view.GetRow(row) as Song);
            nextSong = Choose(rows, song, shuffle, direction, seconds, random);
            if (nextSong == null)
                return false;
            SelectSong(nextSong);
            return true;
        }

        /// <summary>
        /// Shuffle picks any other row at random. Otherwise Next takes the row below (the first
        /// row when the song is not shown, none after the last) and Previous the row above (the
        /// first row at the top), or the same song once it has played RestartSeconds.
        /// </summary>
        private static Song Choose(List<Song> rows, Song song, bool shuffle, PlaybackBar.TrackDirection direction, double seconds, Random random)
        {
            if (rows.Count == 0)
                return null;
            int index = song == null ? -1 : rows.IndexOf(song);
            // This check comes before shuffle, so Previous after RestartSeconds restarts the song
            // in shuffle too. At exactly 3 seconds it still goes back.
            if (direction == PlaybackBar.TrackDirection.Prev && index >= 0 && seconds > RestartSeconds)
                return song;
            if (shuffle)
            {
                // A single row is returned even when it is the current song.
                if (rows.Count == 1)
                    return rows[0];
                // With the current song shown, the pick skips its index. For 5 rows and current
                // index 2, pick is 0 to 3, and picks 2 and 3 map to 3 and 4, so index 2 is never
                // chosen. A song that is not shown lets any row be picked.
                int pick = random.Next(rows.Count - (index >= 0 ? 1 : 0));
                return rows[index >= 0 && pick >= index ? pick + 1 : pick];
            }
            if (direction == PlaybackBar.TrackDirection.Next)
                return index + 1 < rows.Count ? rows[index + 1] : null;
            // Math.Max(0, -2) is 0, so Previous at the top or for an unshown song gives the first
            // row.
            return rows[Math.Max(0, index - 1)];
        }

        private void OnGridDoubleClick(object sender, EventArgs e)
        {
            var hit = view.CalcHitInfo(grid.PointToClient(MousePosition));
            var song = hit.InRow ? view.GetRow(hit.RowHandle) as Song : null;
            if (song == null)
                return;
            if (offsetRequested != null)
                offsetRequested(0);
            if (playRequested != null)
                playRequested(song);
        }

        private void OnVolumeChanged(object sender, EventArgs e) { if (!showingVolume && volumeRequested != null) volumeRequested(volume.Value); }
        private void OnMuteChanged(object sender, EventArgs e) { if (muteRequested != null) muteRequested(mute.Checked); }
        private void OnRemoteChanged(object sender, EventArgs e) { if (remoteRequested != null) remoteRequested(remote.Checked); }

        private void OnCover(Song song, Image image)
        {
            // Cover events may arrive off the UI thread; BeginInvoke posts the call back without
            // blocking the raiser.
            if (InvokeRequired)
            {
                BeginInvoke(new AppEvents.PlayerEventHandler(OnCover), song, image);
                return;
            }
            coverImage = image;
            ShowCover();
        }

        private void ShowCover()
        {
            if (coverImage == null)
                return;
            var faded = new Bitmap(coverImage.Width, coverImage.Height);
            using (var graphics = Graphics.FromImage(faded))
            using (var attributes = new ImageAttributes())
            {
                // Matrix33 scales the alpha channel; coverAlpha 100 draws at 100/255, about 0.39.
                // The clamp keeps alpha at 0 to 255 whatever SetCoverAlpha was given.
                attributes.SetColorMatrix(new ColorMatrix {Matrix33 = Math.Max(0, Math.Min(255, coverAlpha)) / 255f});
                graphics.DrawImage(coverImage, new Rectangle(Point.Empty, faded.Size), 0, 0, faded.Width, faded.Height, GraphicsUnit.Pixel, attributes);
            }
            // The old bitmap is disposed only after the box holds the new one, so the box never
            // shows a disposed image. coverImage itself belongs to the event's raiser and is kept.
            Image old = cover.Image;
            cover.Image = faded;
            if (old != null)
                old.Dispose();
        }

        private void ShowCount()
        {
            // source is null before Bind, and while loading is visible the loading message stays.
            if (source != null && !loading.Visible)
                message.Text = string.Format("{0} of {1} songs", view.DataRowCount, source.Count);
        }

        /// <summary>
        /// Keeps the view's state (the navigator's width) for the next start.
        /// </summary>
        public void SaveState()
        {
            Settings.Default.navigatorWidth = split.SplitterDistance;
            Settings.Default.Save();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The clamp keeps the saved width within what the split allows (SplitContainer refuses
            // an out-of-range distance). With Width 800, Panel2MinSize 25 and SplitterWidth 4, the
            // most is 771.
            split.SplitterDistance = Math.Max(split.Panel1MinSize, Math.Min(split.Width - split.Panel2MinSize - split.SplitterWidth, Settings.Default.navigatorWidth));
        }

        protected override void Dispose(bool disposing)
        {
            // A new delegate with the same target and method is equal to the subscribed one, so it
            // is removed.
            if (disposing)
                AppEvents.Unsubscribe(new AppEvents.PlayerEventHandler(OnCover));
            base.Dispose(disposing);
        }

        /// <summary>
        /// Rows sort by the order column, ascending. The order and available columns are unbound,
        /// so their values come from outside the Song fields.
        /// </summary>
        private void InitializeComponent()
        {
            split = new SplitContainer();
            navigator = new PlaylistNavigator();
            grid = new GridControl();
            view = new GridView();
            orderColumn = new GridColumn();
            titleColumn = new GridColumn();
            artistColumn = new GridColumn();
            albumColumn = new GridColumn();
            genreColumn = new GridColumn();
            camelotColumn = new GridColumn();
            durationColumn = new GridColumn();
            availableColumn = new GridColumn();
            bar = new Panel();
            cover = new PictureBox();
            message = new LabelControl();
            loading = new ProgressBarControl();
            tools = new FlowLayoutPanel();
            mode = new LabelControl();
            volume = new TrackBarControl();
            mute = new CheckEdit();
            remote = new CheckEdit();
            SuspendLayout();
            split.Dock = DockStyle.Fill;
            split.FixedPanel = FixedPanel.Panel1;
            split.Name = "split";
            split.Panel1.Controls.Add(navigator);
            split.Panel2.Controls.Add(grid);
            split.Panel2.Controls.Add(bar);
            navigator.Dock = DockStyle.Fill;
            navigator.Name = "navigator";
            grid.Dock = DockStyle.Fill;
            grid.MainView = view;
            grid.Name = "grid";
            grid.DoubleClick += new EventHandler(OnGridDoubleClick);
            view.Columns.AddRange(new GridColumn[] {orderColumn, titleColumn, artistColumn, albumColumn, genreColumn, camelotColumn, durationColumn, availableColumn});
            view.OptionsSelection.MultiSelect = true;
            view.SortInfo.Add(orderColumn, ColumnSortOrder.Ascending);
            view.CustomRowFilter += new RowFilterEventHandler(OnCustomRowFilter);
            orderColumn.Caption = StringTable.Get(-1274267684);
            orderColumn.FieldName = "order";
            orderColumn.UnboundType = UnboundColumnType.Decimal;
            orderColumn.Visible = true;
            titleColumn.Caption = "Title";
            titleColumn.FieldName = "title";
            titleColumn.Visible = true;
            artistColumn.Caption = "Artist";
            artistColumn.FieldName = "artist";
            artistColumn.Visible = true;
            albumColumn.Caption = "Album";
            albumColumn.FieldName = "album";
            albumColumn.Visible = true;
            genreColumn.Caption = "Genre";
            genreColumn.FieldName = "genre";
            genreColumn.Visible = true;
            camelotColumn.Caption = "Camelot";
            camelotColumn.FieldName = "camelot";
            camelotColumn.Visible = true;
            durationColumn.Caption = "Duration";
            durationColumn.FieldName = "duration";
            durationColumn.Visible = true;
            availableColumn.Caption = StringTable.Get(-1274267692);
            availableColumn.FieldName = "available";
            availableColumn.UnboundType = UnboundColumnType.Boolean;
            availableColumn.Visible = true;
            bar.Controls.Add(message);
            bar.Controls.Add(loading);
            bar.Controls.Add(cover);
            bar.Controls.Add(tools);
            bar.Dock = DockStyle.Top;
            bar.Name = "bar";
            bar.Padding = new Padding(2);
            bar.Size = new Size(600, 52);
            cover.Dock = DockStyle.Left;
            cover.Name = "cover";
            cover.Size = new Size(48, 48);
            cover.SizeMode = PictureBoxSizeMode.Zoom;
            message.Appearance.TextOptions.HAlignment = HorzAlignment.Near;
            message.AutoSizeMode = LabelAutoSizeMode.None;
            message.Dock = DockStyle.Fill;
            message.Name = "message";
            loading.Dock = DockStyle.Right;
            loading.Name = "loading";
            loading.Size = new Size(100, 48);
            loading.Style = ProgressBarStyle.Marquee;
            loading.Visible = false;
            tools.AutoSize = true;
            tools.Controls.Add(mode);
            tools.Controls.Add(volume);
            tools.Controls.Add(mute);
            tools.Controls.Add(remote);
            tools.Dock = DockStyle.Right;
            tools.Name = "tools";
            tools.WrapContents = false;
            mode.Margin = new Padding(3, 8, 9, 3);
            mode.Name = "mode";
            volume.Name = "volume";
            volume.Properties.LargeChange = 100;
            volume.Properties.Maximum = 1000;
            volume.Properties.SmallChange = 50;
            volume.Properties.TickFrequency = 100;
            volume.Size = new Size(120, 45);
            volume.EditValueChanged += new EventHandler(OnVolumeChanged);
            mute.AutoSize = true;
            mute.Margin = new Padding(3, 6, 3, 3);
            mute.Name = "mute";
            mute.Properties.Caption = "Mute";
            mute.CheckedChanged += new EventHandler(OnMuteChanged);
            remote.AutoSize = true;
            remote.Margin = new Padding(3, 6, 3, 3);
            remote.Name = "remote";
            remote.Properties.Caption = "Remote";
            remote.CheckedChanged += new EventHandler(OnRemoteChanged);
            Controls.Add(split);
            ResumeLayout(false);
        }
    }
}
