/*
 * The main window of a desktop music player. The constructor loads settings and the playlist,
 * download and cache stores, waits for two background loads, then applies a licence check and the
 * skin. The Load handler wires events from the playback bar, library view, login client, sharing
 * services and media keys, then starts login on the thread pool. Background events are marshalled
 * onto the UI thread through Invoke or BeginInvoke. The isLicensed and isOptionsOpen flags are
 * shared by the handlers, and closing saves state to the stores in a fixed order.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.Skins;
using DevExpress.UserSkins;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Alerter;
using DevExpress.XtraEditors;
using DevExpress.XtraSplashScreen;
using Microsoft.WindowsAPICodePack.Taskbar;
using NLog;
using Periscope.Properties;

#endregion

namespace Periscope {
    public sealed partial class MainForm : XtraForm {
        /// <summary>
        /// Most handlers catch exceptions and log them here instead of showing them, so a failing
        /// handler leaves the UI running.
        /// </summary>
        private readonly Logger logger = LogManager.GetLogger(@"MainForm");
        /// <summary>
        /// Set from the licence check in the constructor and changed only by SetLicensed. Read at
        /// load, when opening options and when the startup worker completes.
        /// </summary>
        private bool isLicensed;
        /// <summary>
        /// True only while the modal options dialog is open. HandleMediaKey ignores every key while
        /// it is set.
        /// </summary>
        private bool isOptionsOpen;
        /// <summary>
        /// Created and started in OnShown. It only delays the startup prompts.
        /// </summary>
        private BackgroundWorker startupWorker;

        /// <summary>
        /// Owns the look-and-feel, alert control, bar manager and popup images. Dispose
        /// unsubscribes handlers only when this is non-null.
        /// </summary>
        private IContainer components;
        private TableLayoutPanel mainLayout;
        private PanelControl headerPanel;
        private TableLayoutPanel headerLayout;
        private TableLayoutPanel searchLayout;
        private PlaybackBar playbackBar;
        private PanelControl searchContainer;
        private SearchPanel searchPanel;
        private DevExpress.LookAndFeel.DefaultLookAndFeel defaultLookAndFeel;
        private AlertControl alertControl;
        private BarManager barManager;
        private Bar mainMenuBar;
        private BarDockControl barDockControlTop;
        private BarDockControl barDockControlBottom;
        private BarDockControl barDockControlLeft;
        private BarDockControl barDockControlRight;
        private BarSubItem fileMenu;
        private BarButtonItem exitItem;
        private BarSubItem accountMenu;
        private BarButtonItem optionsItem;
        private BarButtonItem loginItem;
        private BarButtonItem refreshItem;
        private BarSubItem helpMenu;
        private BarButtonItem aboutItem;
        private BarButtonItem registerItem;
        private BarButtonItem updateItem;
        private BarButtonItem spareItem;
        private DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repositoryItemTextEdit;
        private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit repositoryItemCheckEdit;
        private LibraryView libraryView;
        private BarButtonItem deactivateItem;
        private DevExpress.Utils.ImageCollection popupImages;
        /// <summary>
        /// Shows the wait form while a login runs (ShowWaitForm and HideWaitForm).
        /// </summary>
        private SplashScreenManager splashScreenManager;

        /// <summary>
        /// The order matters. Settings and stores are loaded before MainFormLoad binds the library
        /// view to DownloadStore and subscribes to events.
        /// </summary>
        public MainForm() {
            InitializeComponent();
            BonusSkins.Register();
            SkinManager.EnableFormSkins();
            // When the updateRequired flag is set, Upgrade runs, the flag is cleared, framework4
            // is set and all of it is saved at once. The block therefore runs again only if the
            // flag is set to true again.
            if (Settings.Default.updateRequired) {
                Settings.Default.Upgrade();
                Settings.Default.updateRequired = false;
                Settings.Default.framework4 = true;
                Settings.Default.Save();
            }
            PlaylistStore.Load();
            AppPaths.CreateFolders();
            // These two loads run on the thread pool while DownloadStore.Load runs on the UI thread.
            // Both are awaited before the licence check and skin setup. If either task faults,
            // Wait throws an AggregateException out of the constructor.
            var refreshTask = Task.Factory.StartNew(() => LibraryService.PrepareFolder());
            var cacheTask = Task.Factory.StartNew(() => SongCache.LoadSettings());
            DownloadStore.Load();
            refreshTask.Wait();
            cacheTask.Wait();
            // Stays false unless the checker's aoj call returns true for the saved serial. The
            // checker is disposed by the using block.
            bool licensed = false;
            using (var checker = new LicenseChecker()) {
                licensed = checker.aoj(Settings.Default.Serial);
            }
            // The saved skin is applied first. For an unlicensed copy it is replaced further down.
            defaultLookAndFeel.LookAndFeel.SkinName = Settings.Default.userSkin;
            // The lock state read here is written back to the same setting in MainFormClosing.
            if (Properties.Settings.Default.playPauseLock) {
                KeyCaptureBox.SetPlayMode(PlayMode.Locked);
            }
            else {
                KeyCaptureBox.SetPlayMode(PlayMode.Unlocked);
            }
            isLicensed = licensed;
            // An unlicensed copy disables the song cache, forces a fixed skin and hides the
            // library view's available column. SetLicensed(true) later restores only the column,
            // title and menu state.
            if (!licensed) {
                SongCache.SetEnabled(false);
                defaultLookAndFeel.LookAndFeel.SkinName = @"Development";
                libraryView.ShowAvailableColumn(false);
            }
        }

        /// <summary>
        /// Removes the song-downloaded and library-loaded subscriptions, the login wait handlers
        /// and the skip handler, and detaches the store's binding source before disposing the
        /// components.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                AppEvents.Unsubscribe(new AppEvents.SongDownloadedHandler(OnSongDownloaded));
                AppEvents.Unsubscribe(new AppEvents.LibraryLoadedHandler(OnLibraryLoaded));
                AuthClient.LoginStarted -= ShowWaitForm;
                AuthClient.LoginEnded -= HideWaitForm;
                playbackBar.RemoveTrackSkipHandler(OnTrackSkip);
                DownloadStore.SetBindingSource((BindingSource) null);
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Registered with playbackBar.AddModeHandler in MainFormLoad. It passes the new mode to
        /// the library view for display.
        /// </summary>
        private void OnModeChanged(PlaybackModes.PlaybackMode mode) {
            libraryView.ShowPlaybackMode(mode);
        }

        /// <summary>
        /// Every subscription is made before the login task starts, so LoginStarted, LoginEnded and
        /// ErrorReceived raised by AuthClient.Login reach their handlers.
        /// </summary>
        private void MainFormLoad(object sender, EventArgs e) {
            logger.Info(@"code 10.8 design mode");
            AppEvents.Subscribe(new AppEvents.SongDownloadedHandler(OnSongDownloaded));
            AppEvents.Subscribe(new AppEvents.LibraryLoadedHandler(OnLibraryLoaded));
            AppEvents.Subscribe(new AppEvents.SongScrobbledHandler(ShowScrobbledPopup));
            AppEvents.Subscribe(new AppEvents.StarredHandler(AddStarred));

            playbackBar.AddTrackSkipHandler(OnTrackSkip);

            playbackBar.AddModeHandler(OnModeChanged);

            TwitterSharer.GetInstance().AddTweetPostedHandler(ShowTweetedPopup);

            FacebookService.GetInstance().AddSongHandler(ShowFacebookPopup);

            libraryView.GetNavigator().AddPlaylistChangedHandler(OnPlaylistChanged);

            libraryView.Subscribe(new LibraryView.OffsetRequestedHandler(OnOffsetRequested));

            libraryView.Subscribe(new LibraryView.VolumeRequestedHandler(OnVolumeRequested));

            libraryView.Subscribe(new LibraryView.RemoteRequestedHandler(OnRemoteRequested));

            libraryView.Subscribe(new LibraryView.MuteRequestedHandler(OnMuteRequested));

            libraryView.Subscribe(new LibraryView.PlayRequestedHandler(OnPlayRequested));

            AuthClient.ErrorReceived += ShowAuthError;

            AuthClient.LoginStarted += ShowWaitForm;

            AuthClient.LoginEnded += HideWaitForm;

            EventHandlers.AddMediaKeyHandler(new EventHandlers.MediaKeyHandler(OnMediaKey));
            // Runs on the thread pool. Its events (ErrorReceived, LoginStarted, LoginEnded) can
            // arrive off the UI thread, so the handlers they reach marshal themselves.
            Task.Factory.StartNew(() => AuthClient.Login());
            // OnSongDownloaded compares against this same binding source's DataSource, so the view
            // must be bound to it.
            libraryView.Bind(DownloadStore.GetBindingSource());
            UpdateTitle(isLicensed);
            // The playback engine is started with the licence flag fixed by the constructor.
            playbackBar.InitializeEngine(isLicensed);
            searchPanel.LoadSettings();
            deactivateItem.Enabled = isLicensed;
            // The displayed volume is read back from the bar after the engine is initialized,
            // replacing the zero set in InitializeComponent.
            libraryView.ShowVolume(playbackBar.GetVolume());
            // The setting is a percentage; ApplyCoverTransparency turns it into an alpha value.
            ApplyCoverTransparency(Settings.Default.coverTransparency);
            PlaylistStore.AnnounceLocalPlaylists();
        }


        /// <summary>
        /// Called from the login thread. Invoke blocks that thread until the wait form is up. The
        /// form is disabled while the wait form shows, and the visibility check stops a second wait
        /// form from opening.
        /// </summary>
        private void ShowWaitForm() {
            if (!InvokeRequired) {
                if (!splashScreenManager.IsSplashFormVisible) {
                    Enabled = false;
                    splashScreenManager.ShowWaitForm();
                }
            }
            else {
                Invoke(new Action(ShowWaitForm));
            }
        }

        /// <summary>
        /// Re-enables the form only if the wait form was visible. If songs are already loaded
        /// (non-null and non-empty), it also reloads playlists in the background and syncs starred
        /// songs.
        /// </summary>
        private void HideWaitForm() {
            if (!InvokeRequired) {
                if (splashScreenManager.IsSplashFormVisible) {
                    Enabled = true;
                    splashScreenManager.CloseWaitForm();
                }
                if (DownloadStore.GetSongs() != null && DownloadStore.GetSongs().Count > 0) {
                    AppEvents.ReloadPlaylistsInBackground();
                    AppEvents.SyncStarred();
                    return;
                }
            }
            else {
                Invoke(new Action(HideWaitForm));
            }
        }

        /// <summary>
        /// Uses BeginInvoke, so the raising thread does not wait for the store update.
        /// </summary>
        private void AddStarred(Starred starred) {
            if (!InvokeRequired) {
                DownloadStore.SetStarred(starred);
                return;
            }
            BeginInvoke(new Action<Starred>(AddStarred), new object[] {starred});
        }

        /// <summary>
        /// This and the next three handlers pass library-view requests (start offset, mute, volume,
        /// remote mode) straight to the playback bar.
        /// </summary>
        private void OnOffsetRequested(int offset) {
            playbackBar.SetStartOffset(offset);
        }

        private void OnMuteRequested(bool mute) {
            playbackBar.ToggleMute(mute);
        }

        private void OnVolumeRequested(int volume) {
            playbackBar.SetVolume(volume);
        }

        private void OnRemoteRequested(bool remote) {
            playbackBar.SetRemoteModeAndStop(remote);
        }

        /// <summary>
        /// A null song request is ignored.
        /// </summary>
        private void OnPlayRequested(Song song) {
            if (song == null) {
                return;
            }
            playbackBar.PlaySong(song);
        }

        /// <summary>
        /// SharedState must hold the new selection before ShowCurrentPlaylist and
        /// SelectCurrentSong, since both work from the current selection. The wait cursor is
        /// restored in finally, but exceptions still reach the navigator that raised the event.
        /// </summary>
        private void OnPlaylistChanged(ref AlbumSelection selection) {
            try {
                Cursor.Current = Cursors.WaitCursor;
                SharedState.SetCurrent(selection);
                libraryView.ShowCurrentPlaylist();
                SelectCurrentSong();
                searchPanel.ClearSearchText();
                LibraryService.FetchCovers(selection.GetSongs());
            }
            finally {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Selects the playing song only if it belongs to the current selection. Any exception is
        /// logged and the selection is left unchanged.
        /// </summary>
        private void SelectCurrentSong() {
            try {
                if (PlaybackBar.GetCurrentSong() != null && SharedState.GetCurrent().GetSongs().Contains(PlaybackBar.GetCurrentSong())) {
                    libraryView.SelectSong(PlaybackBar.GetCurrentSong());
                }
            }
            catch (Exception ex) {
                logger.Log(LogLevel.Error, ex);
            }
        }

        /// <summary>
        /// Thumbnail buttons need the window Handle, so they are added here and only where
        /// TaskbarManager reports support. The worker's completed event is raised back on the UI
        /// thread, so the prompts it opens run there.
        /// </summary>
        protected override void OnShown(EventArgs e) {
            if (TaskbarManager.IsPlatformSupported) {
                TaskbarManager taskbar = TaskbarManager.Instance;
                var previousButton = new ThumbnailToolBarButton(IconResources.aqf(), @"Previous");
                var playButton = new ThumbnailToolBarButton(IconResources.aqe(), @"Play");
                var pauseButton = new ThumbnailToolBarButton(IconResources.aqd(), @"Pause");
                var nextButton = new ThumbnailToolBarButton(IconResources.aqc(), @"Next");
                previousButton.Click += PreviousThumbnailClick;
                playButton.Click += PlayClick;
                pauseButton.Click += PauseThumbnailClick;
                nextButton.Click += NextThumbnailClick;
                taskbar.ThumbnailToolBars.AddButtons(Handle, previousButton, playButton, pauseButton, nextButton);
            }
            startupWorker = new BackgroundWorker();
            startupWorker.RunWorkerCompleted += StartupWorkerCompleted;
            startupWorker.DoWork += StartupWorkerDoWork;
            startupWorker.RunWorkerAsync();
            SplashScreenManager.HideImage();
        }

        /// <summary>
        /// Runs on a worker thread. The one-second sleep delays the startup prompts without
        /// freezing the window.
        /// </summary>
        private void StartupWorkerDoWork(object sender, DoWorkEventArgs e) {
            Thread.Sleep(1000);
        }

        /// <summary>
        /// The link notice comes first for an unlicensed copy. A blank server setting (after Trim)
        /// opens the login dialog and skips the automatic update check. Otherwise the update check
        /// runs only if AutoUpdate is set, and its result is not shown when it completes.
        /// </summary>
        private void StartupWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            if (!isLicensed) {
                ShowLinkNotice();
            }
            if (string.Compare(Settings.Default.Server.Trim(), string.Empty) == 0) {
                ShowLogin();
                return;
            }
            if (Settings.Default.AutoUpdate) {
                CheckForUpdates(false);
            }
        }

        /// <summary>
        /// Answering No cancels the close and saves nothing. Otherwise the play lock and search
        /// settings are saved, then events and playback are shut down before the cache, view state
        /// and download store are saved.
        /// </summary>
        private void MainFormClosing(object sender, FormClosingEventArgs e) {
            if (XtraMessageBox.Show("Are you sure you want to exit?", "Periscope", MessageBoxButtons.YesNo,
                                    MessageBoxIcon.Question) == DialogResult.No) {
                e.Cancel = true;
                return;
            }
            if (PlaybackBar.IsMuted()) {
                PlaylistStore.Save();
            }
            Settings.Default.playPauseLock = KeyCaptureBox.GetPlayMode() == PlayMode.Locked;
            searchPanel.SaveSettings();
            AppEvents.Shutdown();
            playbackBar.Shutdown();
            SongCache.SaveSettings();
            libraryView.SaveState();
            DownloadStore.Save();
        }

        /// <summary>
        /// The library view chooses the next song from the current song, the bar's expanded state,
        /// the direction and the seconds played. If it finds none, the bar's display is reset. Off
        /// the UI thread the call is re-queued with BeginInvoke.
        /// </summary>
        private void OnTrackSkip(Song song, PlaybackBar.TrackDirection direction) {
            if (!InvokeRequired) {
                try {
                    Song nextSong;
                    if (libraryView.TryChooseNext(song, playbackBar.IsExpanded(), direction, playbackBar.GetPlaybackSeconds(), out nextSong)) {
                        playbackBar.PlaySong(nextSong);
                    }
                    else {
                        playbackBar.ResetDisplay();
                    }
                }
                catch (Exception ex) {
                    logger.Log(LogLevel.Error, ex);
                }
            }
            else {
                BeginInvoke(new Action<Song, PlaybackBar.TrackDirection>(OnTrackSkip), new object[] {song, direction});
            }
        }

        /// <summary>
        /// Registered on the search panel in InitializeComponent. Any exception from filtering is
        /// logged.
        /// </summary>
        private void OnSearch(string text, SearchPanel.SearchMode mode) {
            try {
                // With no download list loaded, searches do nothing.
                if (DownloadStore.GetSongs() == null) {
                    return;
                }
                // Blank text clears the view's filter; otherwise the view shows the songs whose
                // field for the search type holds the text.
                libraryView.Filter(text, mode);
            }
            catch (Exception e) {
                logger.Log(LogLevel.Error, e);
            }
        }

        /// <summary>
        /// A null error is dropped before marshalling. Invoke makes the raising thread wait until
        /// the message box is closed.
        /// </summary>
        private void ShowAuthError(Error error) {
            if (error == null) {
                return;
            }
            if (!InvokeRequired) {
                XtraMessageBox.Show(error.message, @"Last.fm");
            }
            else {
                Invoke(new Action<Error>(ShowAuthError), new object[] {error});
            }
        }

        private void RefreshLibrary(bool ask) {
            try {
                // Continues if IsSignedIn() already returns true or the user completes the login
                // dialog. Otherwise nothing is refreshed, nor when that login has already refreshed
                // an empty library.
                if (!AppEvents.IsSignedIn()) {
                    bool empty = DownloadStore.GetSongs() == null || DownloadStore.GetSongs().Count == 0;
                    if (!ShowLogin() || empty) {
                        return;
                    }
                }
                // With ask false, as when ShowLogin calls this for an empty library, no
                // confirmation is asked.
                if (!ask || XtraMessageBox.Show("Update all your Facebook and Twitter credentials?", "Profile update",
                                                 MessageBoxButtons.YesNo) == DialogResult.Yes) {
                    // The loading and busy flags and the two disabled menu items are restored only
                    // by OnLibraryLoaded, in its finally block.
                    libraryView.SetLoading(true);
                    libraryView.SetBusy(true);
                    refreshItem.Enabled = false;
                    loginItem.Enabled = false;
                    DownloadStore.StartDownload();
                    LibraryService.ClearCovers();
                    PlaylistStore.ClearNetworkPlaylists();
                    libraryView.GetNavigator().ClearSavedPlaylists();
                    AppEvents.DownloadLibrary();
                }
            }
            catch (Exception ex) {
                logger.Log(LogLevel.Error, ex);
            }
        }


        /// <summary>
        /// A song whose id is already stored is skipped. A new one is added only when the binding
        /// source's DataSource is the same list object GetSongs returns (reference comparison);
        /// otherwise it is dropped.
        /// </summary>
        private void OnSongDownloaded(Song song) {
            try {
                if (!InvokeRequired) {
                    if (DownloadStore.Contains(song.id)) {
                        return;
                    }
                    if (DownloadStore.GetBindingSource().DataSource == DownloadStore.GetSongs()) {
                        DownloadStore.Add(song);
                    }
                }
                else {
                    BeginInvoke(new Action<Song>(OnSongDownloaded), new object[] {song});
                }
            }
            catch (Exception ex) {
                logger.Log(LogLevel.Error, ex);
            }
        }

        /// <summary>
        /// Sorts before showing the songs. The finally block re-enables login and refresh and
        /// clears the busy state even when showing fails, so those menu items cannot stay disabled.
        /// </summary>
        private void OnLibraryLoaded() {
            if (!InvokeRequired) {
                try {
                    DownloadStore.Sort();
                    libraryView.SetLoading(false);
                    libraryView.ShowSongs(DownloadStore.GetSongs());
                    AppEvents.ReloadPlaylistsInBackground();
                }
                catch (Exception ex) {
                    logger.Log(LogLevel.Error, ex);
                }
                finally {
                    libraryView.SetBusy(false);
                    loginItem.Enabled = true;
                    refreshItem.Enabled = true;
                    libraryView.SetLoading(false);
                }
            }
            else {
                Invoke(new Action(OnLibraryLoaded));
            }
        }

        /// <summary>
        /// This and the next two handlers marshal with BeginInvoke and differ only in the ShareKind
        /// passed to ShowPopup.
        /// </summary>
        private void ShowScrobbledPopup(Song song) {
            if (!InvokeRequired) {
                ShowPopup(ShareKind.Scrobbled, song);
            }
            else {
                BeginInvoke(new Action<Song>(ShowScrobbledPopup), new object[] {song});
            }
        }

        private void ShowFacebookPopup(Song song) {
            if (!InvokeRequired) {
                ShowPopup(ShareKind.FacebookPosted, song);
            }
            else {
                BeginInvoke(new Action<Song>(ShowFacebookPopup), new object[] {song});
            }
        }

        private void ShowTweetedPopup(Song song) {
            if (!InvokeRequired) {
                ShowPopup(ShareKind.Tweeted, song);
            }
            else {
                BeginInvoke(new Action<Song>(ShowTweetedPopup), new object[] {song});
            }
        }

        /// <summary>
        /// Does nothing when the showPopups setting is off. Each kind maps to the image inserted at
        /// that index in InitializeComponent, and any other value leaves -1 and returns. The
        /// caption is the enum name. For example, artist A, album B and title C give the text "A
        /// from B.\rC".
        /// </summary>
        private void ShowPopup(ShareKind kind, Song song) {
            if (!Properties.Settings.Default.showPopups) {
                return;
            }
            var imageIndex = -1;
            switch (kind) {
                case ShareKind.Scrobbled:
                    imageIndex = 1;
                    break;
                case ShareKind.Tweeted:
                    imageIndex = 2;
                    break;
                case ShareKind.FacebookPosted:
                    imageIndex = 0;
                    break;
            }
            if (imageIndex < 0) {
                return;
            }
            alertControl.Show(this, kind.ToString(), string.Format("{0} from {1}.\r{2}", song.artist, song.album, song.title),
                    popupImages.Images[imageIndex]);
        }

        /// <summary>
        /// Returns true only if the dialog closes with OK and nothing throws. Settings are saved
        /// right away, and an empty or missing song list starts RefreshLibrary(false). Any
        /// exception is logged and the result becomes false.
        /// </summary>
        private bool ShowLogin() {
            bool loggedIn = false;
            try {
                using (LoginForm loginForm = new LoginForm()) {
                    if (loginForm.ShowDialog() == DialogResult.OK) {
                        Settings.Default.Save();
                        loggedIn = true;
                        if (DownloadStore.GetSongs() == null || DownloadStore.GetSongs().Count == 0) {
                            RefreshLibrary(false);
                        }
                    }
                }
            }
            catch (Exception ex) {
                loggedIn = false;
                logger.Log(LogLevel.Error, ex);
            }
            return loggedIn;
        }


        /// <summary>
        /// Answering Yes on the notice opens the registration dialog.
        /// </summary>
        internal void ShowLinkNotice() {
            using (LinkNoticeDialog notice = new LinkNoticeDialog())
                if (notice.ShowDialog() == DialogResult.Yes) {
                    ShowRegistration();
                }
        }

        /// <summary>
        /// An OK result switches the form to the licensed state through SetLicensed(true).
        /// Exceptions are logged, and the dialog is disposed by the using block.
        /// </summary>
        private void ShowRegistration() {
            RegistrationForm registration = new RegistrationForm();
            using (registration) {
                try {
                    bool registered = false;
                    registered = registration.ShowDialog() == DialogResult.OK;
                    if (registered) {
                        SetLicensed(true);
                    }
                }
                catch (Exception ex) {
                    logger.Log(LogLevel.Error, ex);
                }
            }
        }

        /// <summary>
        /// Used with true after registration and with false after deactivation. It updates the
        /// flag, the bar, the available column, the title and the deactivate item together.
        /// </summary>
        private void SetLicensed(bool licensed) {
            try {
                isLicensed = licensed;
                PlaybackBar.SetMuted(licensed);
                libraryView.ShowAvailableColumn(licensed);
                UpdateTitle(licensed);
                deactivateItem.Enabled = licensed;
            }
            catch (Exception ex) {
                logger.Log(LogLevel.Error, ex);
            }
        }

        private void UpdateTitle(bool licensed) {
            try {
                string status = licensed ? "Facebook ON" : "Facebook OFF";
                Text = string.Format("Periscope v{0}.{1} - {2}", Assembly.GetExecutingAssembly().GetName().Version.Major,
                                         Assembly.GetExecutingAssembly().GetName().Version.Build, status);
            }
            catch (Exception ex) {
                logger.Log(LogLevel.Error, ex);
            }
        }

        /// <summary>
        /// Turns a percentage into an alpha value. The decimal cast keeps the division exact: 50
        /// gives 0.5 * 255 = 127.5, truncated to 127. With int arithmetic, any value under 100
        /// would give 0.
        /// </summary>
        private void ApplyCoverTransparency(int percent) {
            try {
                libraryView.SetCoverAlpha((int) ((decimal) percent/100*255));
            }
            catch (Exception ex) {
                logger.Log(LogLevel.Error, ex);
            }
        }

        private void ExitItemClick(object sender, ItemClickEventArgs e) {
            Close();
        }

        private void OptionsItemClick(object sender, ItemClickEventArgs e) {
            ShowOptions();
        }

        internal void ShowOptions() {
            ShowOptions(OptionsForm.OptionsTab.General);
        }

        /// <summary>
        /// The transparency handler is attached only while the dialog is open, so changes apply at
        /// once. isOptionsOpen is cleared in finally even if the dialog throws.
        /// </summary>
        internal void ShowOptions(OptionsForm.OptionsTab tab) {
            try {
                isOptionsOpen = true;
                using (OptionsForm options = new OptionsForm(isLicensed, tab)) {
                    options.AddCoverTransparencyChanged(ApplyCoverTransparency);
                    options.ShowDialog();
                    options.RemoveCoverTransparencyChanged(ApplyCoverTransparency);
                }
            }
            catch (Exception ex) {
                logger.Log(LogLevel.Error, ex);
            }
            finally {
                isOptionsOpen = false;
            }
        }

        private void LoginItemClick(object sender, ItemClickEventArgs e) {
            ShowLogin();
        }

        private void RefreshItemClick(object sender, ItemClickEventArgs e) {
            RefreshLibrary(true);
        }

        private void AboutItemClick(object sender, ItemClickEventArgs e) {
            using (AboutDialog about = new AboutDialog()) {
                about.ShowDialog();
            }
        }

        private void RegisterItemClick(object sender, ItemClickEventArgs e) {
            ShowRegistration();
        }

        private void UpdateItemClick(object sender, ItemClickEventArgs e) {
            CheckForUpdates(true);
        }


        /// <summary>
        /// Runs the job on the thread pool so the UI thread is not blocked. The menu item passes
        /// true and the startup auto-update passes false.
        /// </summary>
        private void CheckForUpdates(bool showOnComplete) {
            PostJob job = new PostJob();
            job.showOnComplete = showOnComplete;
            job.owner = this;
            Task.Factory.StartNew(job.Run);
        }

        /// <summary>
        /// Takes plain EventArgs so it can serve as the Play thumbnail button's Click handler.
        /// </summary>
        private void PlayClick(object sender, EventArgs e) {
            playbackBar.Play();
        }

        private void NextThumbnailClick(object sender, ThumbnailButtonClickedEventArgs e) {
            playbackBar.RequestTrack(PlaybackBar.TrackDirection.Next);
        }

        private void PauseThumbnailClick(object sender, ThumbnailButtonClickedEventArgs e) {
            playbackBar.Pause();
        }

        private void PreviousThumbnailClick(object sender, ThumbnailButtonClickedEventArgs e) {
            playbackBar.RequestTrack(PlaybackBar.TrackDirection.Prev);
        }


        /// <summary>
        /// Registered with EventHandlers.AddMediaKeyHandler in MainFormLoad.
        /// </summary>
        private void OnMediaKey(MediaKey key) {
            HandleMediaKey(key);
        }

        /// <summary>
        /// Off the UI thread, the call is re-run through Invoke. Keys are ignored while options are
        /// open, while the search panel has focus, or unless PlaybackBar.IsMuted returns true.
        /// After a volume key, the view shows the bar's new volume; Shuffle toggles the bar's
        /// expanded state.
        /// </summary>
        private void HandleMediaKey(MediaKey key) {
            if (IsHandleCreated && !InvokeRequired) {
                try {
                    if (isOptionsOpen || searchPanel.Focused
                       ) {
                        return;
                    }
                    if (!PlaybackBar.IsMuted()) {
                        return;
                    }
                    switch (key) {
                        case MediaKey.Mute:
                            libraryView.ToggleMute();
                            break;
                        case MediaKey.Pause:
                            playbackBar.Pause();
                            break;
                        case MediaKey.Play:
                            playbackBar.Play();
                            break;
                        case MediaKey.Shuffle:
                            playbackBar.ToggleExpanded();
                            break;
                        case MediaKey.Skip:
                            playbackBar.RequestTrack(PlaybackBar.TrackDirection.Next);
                            break;
                        case MediaKey.Previous:
                            playbackBar.RequestTrack(PlaybackBar.TrackDirection.Prev);
                            break;
                        case MediaKey.VolumeDown:
                            playbackBar.VolumeDown();
                            libraryView.ShowVolume(playbackBar.GetVolume());
                            break;
                        case MediaKey.VolumeUp:
                            playbackBar.VolumeUp();
                            libraryView.ShowVolume(playbackBar.GetVolume());
                            break;
                    }
                }
                catch (Exception ex) {
                    logger.Log(LogLevel.Error, ex);
                }
            }
            else {
                Invoke(new Action<MediaKey>(HandleMediaKey), new object[] {key});
            }
        }

        /// <summary>
        /// After confirmation, the checker's aom call with the saved serial decides the outcome.
        /// Only a true result switches the form to the unlicensed state through SetLicensed(false).
        /// </summary>
        private void DeactivateItemClick(object sender, ItemClickEventArgs e) {
            if (XtraMessageBox.Show("Are you sure you want to stop the current scrobbling session?", "Stop",
                                     MessageBoxButtons.YesNo) == DialogResult.No) {
                return;
            }
            using (LicenseChecker checker = new LicenseChecker()) {
                if (checker.aom(Settings.Default.Serial)) {
                    XtraMessageBox.Show("Scrobbling session ended.");
                    SetLicensed(false);
                }
                else {
                    XtraMessageBox.Show(
                        "Cannot stop because this computer is not in the system :(\rOr, maybe you are trying to stop after 4 times... we are watching you :O\rWeird things will happen! :O");
                }
            }
        }

        /// <summary>
        /// Builds the layout. The main table has an 88-pixel header row above the library view. The
        /// header splits into the playback bar and a 195-pixel search column. The menu bar holds
        /// three submenus whose items are wired to the click handlers. popupImages gets three
        /// images at indices 0 to 2, which ShowPopup selects by ShareKind. Load and FormClosing are
        /// attached here, and deactivateItem starts disabled until MainFormLoad applies the licence
        /// flag.
        /// </summary>
        private void InitializeComponent() {
            components = new System.ComponentModel.Container();
            var resources = new ComponentResourceManager(typeof(MainForm));
            mainLayout = new TableLayoutPanel();
            headerPanel = new PanelControl();
            headerLayout = new TableLayoutPanel();
            searchLayout = new TableLayoutPanel();
            searchContainer = new PanelControl();
            searchPanel = new SearchPanel();
            playbackBar = new PlaybackBar();
            libraryView = new LibraryView();
            defaultLookAndFeel = new DevExpress.LookAndFeel.DefaultLookAndFeel(components);
            alertControl = new AlertControl(components);
            barManager = new BarManager(components);
            mainMenuBar = new Bar();
            fileMenu = new BarSubItem();
            exitItem = new BarButtonItem();
            accountMenu = new BarSubItem();
            optionsItem = new BarButtonItem();
            loginItem = new BarButtonItem();
            refreshItem = new BarButtonItem();
            helpMenu = new BarSubItem();
            aboutItem = new BarButtonItem();
            registerItem = new BarButtonItem();
            deactivateItem = new BarButtonItem();
            updateItem = new BarButtonItem();
            barDockControlTop = new BarDockControl();
            barDockControlBottom = new BarDockControl();
            barDockControlLeft = new BarDockControl();
            barDockControlRight = new BarDockControl();
            spareItem = new BarButtonItem();
            repositoryItemTextEdit = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
            repositoryItemCheckEdit = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            splashScreenManager = new SplashScreenManager(this, typeof(WaitForm1), true, true);
            popupImages = new DevExpress.Utils.ImageCollection(components);
            mainLayout.SuspendLayout();
            ((ISupportInitialize) headerPanel).BeginInit();
            headerPanel.SuspendLayout();
            headerLayout.SuspendLayout();
            searchLayout.SuspendLayout();
            ((ISupportInitialize) searchContainer).BeginInit();
            searchContainer.SuspendLayout();
            ((ISupportInitialize) barManager).BeginInit();
            ((ISupportInitialize) repositoryItemTextEdit).BeginInit();
            ((ISupportInitialize) repositoryItemCheckEdit).BeginInit();
            ((ISupportInitialize) popupImages).BeginInit();
            SuspendLayout();

            mainLayout.ColumnCount = 1;
            mainLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            mainLayout.Controls.Add(headerPanel, 0, 0);
            mainLayout.Controls.Add(libraryView, 0, 1);
            mainLayout.Dock = DockStyle.Fill;
            mainLayout.Location = new Point(0, 22);
            mainLayout.Name = "mainLayout";
            mainLayout.RowCount = 2;
            mainLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 88F));
            mainLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            mainLayout.Size = new Size(933, 470);
            mainLayout.TabIndex = 0;

            headerPanel.Controls.Add(headerLayout);
            headerPanel.Dock = DockStyle.Fill;
            headerPanel.Location = new Point(3, 3);
            headerPanel.Name = "headerPanel";
            headerPanel.Size = new Size(927, 82);
            headerPanel.TabIndex = 1;

            headerLayout.ColumnCount = 2;
            headerLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            headerLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 195F));
            headerLayout.Controls.Add(searchLayout, 1, 0);
            headerLayout.Controls.Add(playbackBar, 0, 0);
            headerLayout.Dock = DockStyle.Fill;
            headerLayout.Location = new Point(2, 2);
            headerLayout.Name = "headerLayout";
            headerLayout.RowCount = 1;
            headerLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            headerLayout.Size = new Size(923, 78);
            headerLayout.TabIndex = 5;

            searchLayout.ColumnCount = 1;
            searchLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            searchLayout.Controls.Add(searchContainer, 0, 0);
            searchLayout.Dock = DockStyle.Fill;
            searchLayout.Location = new Point(731, 3);
            searchLayout.Name = "searchLayout";
            searchLayout.RowCount = 1;
            searchLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 69.69697F));
            searchLayout.Size = new Size(189, 72);
            searchLayout.TabIndex = 0;

            searchContainer.Appearance.BackColor = Color.Transparent;
            searchContainer.Appearance.Options.UseBackColor = true;
            searchContainer.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            searchContainer.Controls.Add(searchPanel);
            searchContainer.Dock = DockStyle.Fill;
            searchContainer.Location = new Point(0, 0);
            searchContainer.Margin = new Padding(0);
            searchContainer.Name = "searchContainer";
            searchContainer.Size = new Size(189, 72);
            searchContainer.TabIndex = 0;

            searchPanel.Appearance.BackColor = Color.Transparent;
            searchPanel.Appearance.Options.UseBackColor = true;
            searchPanel.Location = new Point(0, 11);
            searchPanel.Name = "searchPanel";
            searchPanel.Size = new Size(181, 44);
            searchPanel.TabIndex = 8;
            searchPanel.TabStop = false;
            searchPanel.AddSearchHandler(OnSearch);

            playbackBar.SetStartOffset(0);
            playbackBar.Dock = DockStyle.Fill;
            playbackBar.Location = new Point(3, 3);
            playbackBar.Name = "playbackBar";
            playbackBar.Size = new Size(722, 72);
            playbackBar.TabIndex = 1;
            playbackBar.TabStop = false;
            playbackBar.SetVolume(0);

            libraryView.Dock = DockStyle.Fill;
            libraryView.Location = new Point(3, 91);
            libraryView.Name = "libraryView";
            libraryView.SetLoading(false);
            libraryView.Size = new Size(927, 376);
            libraryView.TabIndex = 2;
            libraryView.TabStop = false;
            libraryView.ShowVolume(0);

            alertControl.AutoFormDelay = 4000;
            alertControl.AutoHeight = true;
            alertControl.FormDisplaySpeed = AlertFormDisplaySpeed.Slow;
            alertControl.FormShowingEffect = AlertFormShowingEffect.SlideHorizontal;
            alertControl.ShowPinButton = false;
            alertControl.ShowToolTips = false;

            barManager.Bars.AddRange(new Bar[] {mainMenuBar});
            barManager.DockControls.Add(barDockControlTop);
            barManager.DockControls.Add(barDockControlBottom);
            barManager.DockControls.Add(barDockControlLeft);
            barManager.DockControls.Add(barDockControlRight);
            barManager.Form = this;
            barManager.Items.AddRange(new BarItem[] {
                fileMenu, exitItem, accountMenu, optionsItem, loginItem, refreshItem, spareItem, helpMenu, aboutItem,
                registerItem, updateItem, deactivateItem
            });
            barManager.MainMenu = mainMenuBar;
            barManager.MaxItemId = 16;
            barManager.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
                repositoryItemTextEdit, repositoryItemCheckEdit
            });

            mainMenuBar.BarName = StringTable.Get(-1274271759);
            mainMenuBar.DockCol = 0;
            mainMenuBar.DockRow = 0;
            mainMenuBar.DockStyle = BarDockStyle.Top;
            mainMenuBar.LinksPersistInfo.AddRange(new LinkPersistInfo[] {
                new LinkPersistInfo(fileMenu),
                new LinkPersistInfo(accountMenu),
                new LinkPersistInfo(helpMenu)
            });
            mainMenuBar.OptionsBar.AllowQuickCustomization = false;
            mainMenuBar.OptionsBar.DisableClose = true;
            mainMenuBar.OptionsBar.DisableCustomization = true;
            mainMenuBar.OptionsBar.MultiLine = true;
            mainMenuBar.OptionsBar.UseWholeRow = true;
            mainMenuBar.Text = StringTable.Get(-1274271759);

            fileMenu.Caption = StringTable.Get(-1274271775);
            fileMenu.Id = 0;
            fileMenu.LinksPersistInfo.AddRange(new LinkPersistInfo[] {
                new LinkPersistInfo(exitItem)
            });
            fileMenu.Name = "fileMenu";

            exitItem.Caption = StringTable.Get(-1274271804);
            exitItem.Id = 1;
            exitItem.Name = "exitItem";
            exitItem.ItemClick += ExitItemClick;

            accountMenu.Caption = StringTable.Get(-1274272223);
            accountMenu.Id = 2;
            accountMenu.LinksPersistInfo.AddRange(new LinkPersistInfo[] {
                new LinkPersistInfo(optionsItem),
                new LinkPersistInfo(loginItem, true),
                new LinkPersistInfo(refreshItem)
            });
            accountMenu.Name = "accountMenu";

            optionsItem.Caption = StringTable.Get(-1274272253);
            optionsItem.Id = 3;
            optionsItem.Name = "optionsItem";
            optionsItem.ItemClick += OptionsItemClick;

            loginItem.Caption = StringTable.Get(-1274272166);
            loginItem.Id = 4;
            loginItem.Name = "loginItem";
            loginItem.ItemClick += LoginItemClick;

            refreshItem.Caption = StringTable.Get(-1274272094);
            refreshItem.Id = 5;
            refreshItem.Name = "refreshItem";
            refreshItem.ItemClick += RefreshItemClick;

            helpMenu.Caption = StringTable.Get(-1274272030);
            helpMenu.Id = 8;
            helpMenu.LinksPersistInfo.AddRange(new LinkPersistInfo[] {
                new LinkPersistInfo(aboutItem),
                new LinkPersistInfo(registerItem, true),
                new LinkPersistInfo(deactivateItem),
                new LinkPersistInfo(updateItem, true)
            });
            helpMenu.Name = "helpMenu";

            aboutItem.Caption = StringTable.Get(-1274272059);
            aboutItem.Id = 9;
            aboutItem.Name = "aboutItem";
            aboutItem.ItemClick += AboutItemClick;

            registerItem.Caption = StringTable.Get(-1274271456);
            registerItem.Id = 10;
            registerItem.Name = "registerItem";
            registerItem.ItemClick += RegisterItemClick;

            deactivateItem.Caption = StringTable.Get(-1274271382);
            deactivateItem.Enabled = false;
            deactivateItem.Id = 15;
            deactivateItem.Name = "deactivateItem";
            deactivateItem.ItemClick += DeactivateItemClick;

            updateItem.Caption = StringTable.Get(-1274271312);
            updateItem.Id = 11;
            updateItem.Name = "updateItem";
            updateItem.ItemClick += UpdateItemClick;

            barDockControlTop.CausesValidation = false;
            barDockControlTop.Dock = DockStyle.Top;
            barDockControlTop.Location = new Point(0, 0);
            barDockControlTop.Size = new Size(933, 22);

            barDockControlBottom.CausesValidation = false;
            barDockControlBottom.Dock = DockStyle.Bottom;
            barDockControlBottom.Location = new Point(0, 492);
            barDockControlBottom.Size = new Size(933, 0);

            barDockControlLeft.CausesValidation = false;
            barDockControlLeft.Dock = DockStyle.Left;
            barDockControlLeft.Location = new Point(0, 22);
            barDockControlLeft.Size = new Size(0, 470);

            barDockControlRight.CausesValidation = false;
            barDockControlRight.Dock = DockStyle.Right;
            barDockControlRight.Location = new Point(933, 22);
            barDockControlRight.Size = new Size(0, 470);

            spareItem.Caption = StringTable.Get(-1274272030);
            spareItem.Id = 6;
            spareItem.Name = "spareItem";

            repositoryItemTextEdit.AutoHeight = false;
            repositoryItemTextEdit.Name = "repositoryItemTextEdit";

            repositoryItemCheckEdit.AutoHeight = false;
            repositoryItemCheckEdit.Name = "repositoryItemCheckEdit";

            popupImages.ImageSize = new Size(50, 50);
            popupImages.ImageStream = (DevExpress.Utils.ImageCollectionStreamer) resources.GetObject(StringTable.Get(-1274271709));
            popupImages.InsertImage(IconResources.xj(), StringTable.Get(-1274271622), typeof(IconResources), 0);
            popupImages.Images.SetKeyName(0, StringTable.Get(-1274271622));
            popupImages.InsertImage(IconResources.xp(), StringTable.Get(-1274271635), typeof(IconResources), 1);
            popupImages.Images.SetKeyName(1, StringTable.Get(-1274271635));
            popupImages.InsertImage(IconResources.yp(), StringTable.Get(-1274271648), typeof(IconResources), 2);
            popupImages.Images.SetKeyName(2, StringTable.Get(-1274271648));

            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(933, 492);
            Controls.Add(mainLayout);
            Controls.Add(barDockControlLeft);
            Controls.Add(barDockControlRight);
            Controls.Add(barDockControlBottom);
            Controls.Add(barDockControlTop);
            Icon = (Icon) resources.GetObject(StringTable.Get(-1274271675));
            LookAndFeel.SkinName = StringTable.Get(-1274271564);
            MinimumSize = new Size(775, 500);
            Name = "MainForm";
            SizeGripStyle = SizeGripStyle.Show;
            Text = StringTable.Get(-1274271575);
            WindowState = FormWindowState.Maximized;
            FormClosing += MainFormClosing;
            Load += MainFormLoad;
            mainLayout.ResumeLayout(false);
            ((ISupportInitialize) headerPanel).EndInit();
            headerPanel.ResumeLayout(false);
            headerLayout.ResumeLayout(false);
            searchLayout.ResumeLayout(false);
            ((ISupportInitialize) searchContainer).EndInit();
            searchContainer.ResumeLayout(false);
            ((ISupportInitialize) barManager).EndInit();
            ((ISupportInitialize) repositoryItemTextEdit).EndInit();
            ((ISupportInitialize) repositoryItemCheckEdit).EndInit();
            ((ISupportInitialize) popupImages).EndInit();
            ResumeLayout(false);
        }

        private sealed partial class PostJob {
            /// <summary>
            /// Set by CheckForUpdates before Run runs on the thread pool.
            /// </summary>
            public MainForm owner;
            /// <summary>
            /// True when the update check comes from the menu item, false when it runs
            /// automatically at startup.
            /// </summary>
            public bool showOnComplete;
        }

        /// <summary>
        /// Each value's name becomes the popup caption. ShowPopup maps Scrobbled to image 1,
        /// Tweeted to image 2 and FacebookPosted to image 0.
        /// </summary>
        private enum ShareKind {
            Scrobbled,
            Tweeted,
            FacebookPosted
        }
    }
}
