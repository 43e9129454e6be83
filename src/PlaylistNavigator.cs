/*
 * Shows a DevExpress navigation bar with three groups: a fixed Music group (Library, Currently
 * Playing and a network playlist item), local playlists, and network playlists. Clicking an entry
 * builds or looks up an AlbumSelection and passes it by ref to subscribers of
 * ActiveNavBarItemChangedEvent. Playlist links keep their playlist id in Item.Tag, and
 * PlaylistStore maps that id to the stored AlbumSelection, so a playlist must be stored before its
 * link is clicked. Two fields carry state between handlers: nbiActiveNavigationBarItem is the
 * entry last shown, and navBarItemLink is the link that the editor, rename and delete act on.
 * Callbacks registered in UserView_Load may arrive on other threads and are marshalled to the UI
 * thread before they touch the bar.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Reflection;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraNavBar;
using DevExpress.XtraNavBar.ViewInfo;
using NLog;
using Periscope;

public sealed class PlaylistNavigator : XtraUserControl
{
    /// <summary>
    /// The selection is passed by ref, so a subscriber can replace the instance, and the caller's
    /// variable then holds the replacement.
    /// </summary>
    internal delegate void PlaylistChangedHandler(ref AlbumSelection playlist);
    /// <summary>
    /// Each place that raises this checks it for null first. With no subscribers, a click only
    /// updates nbiActiveNavigationBarItem.
    /// </summary>
    event PlaylistChangedHandler ActiveNavBarItemChangedEvent;
    /// <summary>
    /// Set to nbiLibrary on load without raising the event. SelectFirstOrNothing re-clicks this
    /// item's first link, and the two Is...Selected methods compare against it by reference.
    /// </summary>
    NavBarItem nbiActiveNavigationBarItem;
    /// <summary>
    /// The selection last handed out for Library. Because it is passed by ref, this field ends up
    /// holding whatever the handler left in the argument.
    /// </summary>
    AlbumSelection library;
    /// <summary>
    /// The link that BeginEditText, both editor handlers and Delete_Click work on.
    /// AddLocalPlaylistLink, the Share branch of LoadPlaylist and a right-click on a link set it.
    /// </summary>
    NavBarItemLink navBarItemLink;

    /// <summary>
    /// Catch blocks throughout log here at Error level and do not rethrow, so a failing handler
    /// leaves the UI running.
    /// </summary>
    Logger logger = LogManager.GetLogger(StringTable.Get(-1274279019));

    public PlaylistNavigator()
    {
        // Creates the groups, items and context menu and wires every event handler, so it must run
        // before any handler can fire.
        InitializeComponent();
    }

    #region Events

    /// <summary>
    /// Handlers are combined into the multicast event, and each handler gets the same ref argument
    /// in turn.
    /// </summary>
    internal void AddPlaylistChangedHandler(PlaylistChangedHandler handler)
    {
        ActiveNavBarItemChangedEvent += handler;
    }

    internal void RemovePlaylistChangedHandler(PlaylistChangedHandler handler)
    {
        ActiveNavBarItemChangedEvent -= handler;
    }

    /// <summary>
    /// True only after the Currently Playing handler got song ids, because CreatePlaylistItems is
    /// the only place that sets this item as active.
    /// </summary>
    public bool IsCurrentlyPlayingSelected()
    {
        return nbiActiveNavigationBarItem == nbiCurrentlyPlaying;
    }

    /// <summary>
    /// True only after a signed-in click on the network item. A click while signed out redirects to
    /// Library and never sets this item.
    /// </summary>
    public bool IsNetworkPlaylistSelected()
    {
        return nbiActiveNavigationBarItem == nbiNetworkPlaylist;
    }

    /// <summary>
    /// Hands subscribers a writable selection of every downloaded song. Example: Library is active
    /// with 120 current songs and 120 downloaded, so the click is ignored; after a download makes
    /// it 121, the list is rebuilt.
    /// </summary>
    private void NavBar_Library_LinkPressed(object sender, NavBarLinkEventArgs e)
    {
        try
        { //Dont recreate for each edit
            // Skips rebuilding the library selection when Library is already active and the counts
            // from SharedState.GetCurrent().GetSongs() and DownloadStore.GetSongs() match. When
            // those counts differ, the list is rebuilt from DownloadStore.GetSongs().
            if (nbiActiveNavigationBarItem != null && nbiActiveNavigationBarItem == nbiLibrary && 
                SharedState.GetCurrent().GetSongs().Count == DownloadStore.GetSongs().Count) 
                return;
            // The active item changes even when nobody is subscribed, so the Is...Selected checks
            // still reflect the click.
            nbiActiveNavigationBarItem = nbiLibrary;
            if (ActiveNavBarItemChangedEvent != null)
            {
                // A new instance is built, so a subscriber still holding the previous selection is
                // not affected by these Add calls.
                library = new AlbumSelection();
                library.SetReadOnly(false);
                foreach (Song song in DownloadStore.GetSongs())
                    library.Add(song);
                ActiveNavBarItemChangedEvent(ref library);
            }
        }
        catch (Exception ex)
        {
            logger.Log(LogLevel.Error, ex);
        }
    }

    /// <summary>
    /// Shows the cached song ids as a read-only list. When TryGetSongIds returns false, nothing
    /// changes and the previous entry stays active.
    /// </summary>
    private void NavBar_CurrentlyPlaying_LinkPressed(object sender, NavBarLinkEventArgs e)
    {
        try
        {
            List<string> songsIDs;
            if (SongCache.TryGetSongIds(out songsIDs))
            {
                CreatePlaylistItems(nbiCurrentlyPlaying, songsIDs, true);
            }
        }
        catch (Exception ex)
        {
            logger.Log(LogLevel.Error, ex);
        }
    }

    /// <summary>
    /// While signed out, the click is turned into a click on link 0 of the Music group, which the
    /// designer makes Library, so the Library handler runs instead.
    /// </summary>
    private void NavBar_NetworkPlaylist_LinkPressed(object sender, NavBarLinkEventArgs e)
    {
        if (!isUserSignedIn())
        {
            gMusic.SelectedLinkIndex = 0;
            gMusic.SelectedLink.PerformClick();
            return;
        }
        else
        {
            // The starred ids are filtered again in CreateSongList, so starred songs that are not
            // downloaded do not appear.
            List<string> songsIDs = DownloadStore.GetStarred().Select(song => song.id).ToList<string>();
            CreatePlaylistItems(nbiNetworkPlaylist, songsIDs, true);
        }
    }

    /// <summary>
    /// Adds a network link for a shared playlist. A missing id or name and an id already in
    /// PlaylistStore are ignored, so repeated refreshes add no duplicates. Songs are resolved
    /// against DownloadStore. Example: an entry of 10 songs with 8 downloaded gives a playlist of 8
    /// and two Info log lines.
    /// </summary>
    private void AddNavigationBarLink(PlaylistWithSongs playlistWithSongs)
    {
        if (playlistWithSongs == null || playlistWithSongs.id == null || playlistWithSongs.name == null)
            return;

        try
        {
            // Off the UI thread, the call is re-entered through Invoke below. Invoke is
            // synchronous, so the caller waits until the link exists.
            if (!this.InvokeRequired)
            {
                if (PlaylistStore.Get(playlistWithSongs.id) != null)
                    return;

                AlbumSelection currPlaylist = new AlbumSelection(AlbumSelection.PlaylistKind.Share, playlistWithSongs.id);
                if (playlistWithSongs.entry != null)
                {
                    foreach (Song song in playlistWithSongs.entry)
                    {
                        if (DownloadStore.Contains(song.id))
                        {
                            // First() cannot throw here, because DownloadStore.Contains(song.id) has
                            // just confirmed that a song with this id exists.
                            var librarySong = DownloadStore.GetSongs().Where(songLocal => songLocal.id == song.id).First();
                            currPlaylist.Add(librarySong);
                        }
                        else
                            logger.Log(LogLevel.Info, string.Format("Couldn't find in library, song:{0} album:{1} title:{2}", song.artist, song.album, song.title));
                    }
                }

                // The flag is true when the owner is not the signed-in user. Delete_Click reads it
                // through IsReadOnly() and refuses to delete a shared playlist when it is set.
                currPlaylist.SetReadOnly(playlistWithSongs.owner != Periscope.Properties.Settings.Default.User);
                currPlaylist.SetName(playlistWithSongs.name);
                currPlaylist.SetOwner(playlistWithSongs.owner);

                // Stored before the link is created, so the PlaylistStore lookup by Tag succeeds
                // as soon as the link can be clicked.
                PlaylistStore.Put(playlistWithSongs.id, currPlaylist);

                NavBarItemLink currNavBarItemLink = gNetwork.AddItem();
                currNavBarItemLink.Item.Caption = playlistWithSongs.name;
                currNavBarItemLink.Item.Hint = string.Format("Id: {0}, By {1}", currPlaylist.GetId(), currPlaylist.GetOwner());
                // The playlist id goes in Tag; NavPlaylists_LinkClick, SelectPlaylistById, the
                // editor and Delete_Click all read it back from there.
                currNavBarItemLink.Item.Tag = playlistWithSongs.id;
                currNavBarItemLink.Item.LinkClicked += new NavBarLinkEventHandler(NavBar_Playlist_LinkClicked);
                // Clears the group's selection, so adding a link does not show it as selected.
                gNetwork.SelectedLink = null;
            }
            else
            {
                 Invoke(new Action<PlaylistWithSongs>(this.AddNavigationBarLink), playlistWithSongs);
            }
        }
        catch (Exception ex)
        {
            logger.Log(LogLevel.Error, ex);
        }
    }

    /// <summary>
    /// Shared LinkClicked handler for every playlist link. The sender is cast to NavBarItem, and a
    /// failed cast is logged.
    /// </summary>
    private void NavBar_Playlist_LinkClicked(object sender, NavBarLinkEventArgs e)
    {
        try
        {
            NavPlaylists_LinkClick((NavBarItem)sender);
        }
        catch (Exception ex)
        {
            logger.Log(LogLevel.Error, ex);
        }
    }

    /// <summary>
    /// An unknown id returns silently. Tags are compared with string equality, so case matters.
    /// </summary>
    public void SelectPlaylistById(string id)
    {
        NavBarItemLink foundLink = null;
        // The lookup checks local links first and then network links. On a match it clicks the
        // link, which raises the change event, and then marks it selected in its own group.
        foundLink = gLocalPlaylists.ItemLinks.Cast<NavBarItemLink>().Where(i => (string)i.Item.Tag == id).FirstOrDefault();
        if (foundLink == null)
            foundLink = gNetwork.ItemLinks.Cast<NavBarItemLink>().Where(i => (string)i.Item.Tag == id).FirstOrDefault();
        if (foundLink == null)
            return;

        foundLink.PerformClick();
        foundLink.Group.SelectedLink = foundLink;
    }

    /// <summary>
    /// Reads the playlist id from the item's first link and passes on whatever PlaylistStore.Get
    /// returns for it. The item becomes active before the lookup.
    /// </summary>
    private void NavPlaylists_LinkClick(NavBarItem navBarItem)
    {
        try
        {
            nbiActiveNavigationBarItem = navBarItem;
            string playlistId = navBarItem.Links[0].Item.Tag as string;
            if (ActiveNavBarItemChangedEvent != null)
            {
                AlbumSelection playlist = PlaylistStore.Get(playlistId);
                ActiveNavBarItemChangedEvent(ref playlist);
            }
        }
        catch (Exception ex)
        {
            logger.Log(LogLevel.Error, ex);
        }
    }

    /// <summary>
    /// Builds a selection from song ids with the given read-only flag. The active item is set even
    /// when there are no subscribers.
    /// </summary>
    private void CreatePlaylistItems(NavBarItem navBarItem, List<String> ids, bool readOnly)
    {
        try
        {
            List<Song> songsToAdd = CreateSongList(ids);

            nbiActiveNavigationBarItem = navBarItem;
            if (ActiveNavBarItemChangedEvent != null)
            {
                AlbumSelection playlist = new AlbumSelection(songsToAdd);
                playlist.SetReadOnly(readOnly);
                ActiveNavBarItemChangedEvent(ref playlist);
            }
        }
        catch (Exception e)
        {
            logger.Log(LogLevel.Error, e);
        }
    }

    /// <summary>
    /// A LINQ join keeps the order of the outer sequence, so songs come out in DownloadStore order,
    /// one per matching id. Example: ids [b, a, b] against stored songs [a, b] give [a, b, b]. On
    /// an exception the list stays empty, because it is only assigned after ToList finishes.
    /// </summary>
    private List<Song> CreateSongList(List<String> ids)
    {
        List<Song> songsToAdd = new List<Song>();
        try
        {
            List<Song> songs = DownloadStore.GetSongs();
            var query = from songLocal in songs
                        join songIdRemote in ids on songLocal.id equals songIdRemote
                        select songLocal;
            songsToAdd = query.ToList<Song>();
        }
        catch (Exception e)
        {
            logger.Log(LogLevel.Error, e);
        }
        return songsToAdd;
    }

    /// <summary>
    /// Removes only network links and Share-kind playlists; local playlists stay. EndUpdate sits in
    /// finally, so the bar is not left in update mode when clearing throws.
    /// </summary>
    public void ClearSavedPlaylists()
    {
        try
        {
            NavPlaylists.BeginUpdate();
            gNetwork.ItemLinks.Clear();
            PlaylistStore.RemoveAll(AlbumSelection.PlaylistKind.Share);
        }
        catch (Exception e)
        {
            logger.Log(LogLevel.Error, e);
        }
        finally
        {
            NavPlaylists.EndUpdate();
        }
    }

    /// <summary>
    /// Registers three callbacks. Refresh and playlist-update go to AddNavigationBarLink, and the
    /// overload is chosen by each delegate's parameter types. Cache-cleared goes to
    /// SelectFirstOrNothing.
    /// </summary>
    private void UserView_Load(object sender, EventArgs e)
    {
        try
        {
            nbiActiveNavigationBarItem = nbiLibrary;

            AppEvents.Subscribe(new AppEvents.RefreshCallback(this.AddNavigationBarLink));
            SongCache.AddCacheClearedHandler(new SongCache.CacheClearedHandler(this.SelectFirstOrNothing));
            PlaylistStore.AddUpdateCallback(new PlaylistStore.PlaylistUpdateCallback(this.AddNavigationBarLink));
        }
        catch (Exception ex) //lets not brake app on error
        {
            logger.Log(LogLevel.Error, ex);
        }
    }

    /// <summary>
    /// Adds a local link at the end without switching view. An id that is not a GUID makes
    /// Guid.Parse throw, and that is logged. Off the UI thread the call is queued with BeginInvoke
    /// and the caller does not wait.
    /// </summary>
    private void AddNavigationBarLink(string id, string caption)
    {
        try
        {
            if (!this.InvokeRequired)
            {
                this.AddLocalPlaylistLink(Guid.Parse(id), caption, false, false);
            }
            else
            {
                this.BeginInvoke(new Action<string, string>(this.AddNavigationBarLink), id, caption);
            }
        }
        catch (Exception ex)
        {
            logger.Log(LogLevel.Error, ex);
        }
    }

    /// <summary>
    /// Re-clicks the active entry so its list is rebuilt after the song cache is cleared. Example:
    /// with Currently Playing active, its handler asks SongCache for ids again.
    /// </summary>
    private void SelectFirstOrNothing()
    {
        try
        {
            if (nbiActiveNavigationBarItem == null ||
                nbiActiveNavigationBarItem.Links.Count == 0)
                return;

            nbiActiveNavigationBarItem.Links[0].PerformClick();
        }
        catch (Exception ex)
        {
            logger.Log(LogLevel.Error, ex);
        }
    }

    #endregion Events

    #region ContextMenu

    /// <summary>
    /// Creates an empty playlist of the given kind without opening the name editor.
    /// </summary>
    internal void LoadPlaylistKind(AlbumSelection.PlaylistKind playlistKind)
    {
        try
        {
            LoadPlaylist(null, false, playlistKind);
        }
        catch (Exception ex)
        {
            logger.Log(LogLevel.Error, ex);
        }
    }

    /// <summary>
    /// Local playlists are stored and their link is inserted at the top under the default name,
    /// which also sets navBarItemLink. Shared playlists are created on the server, reloaded, and
    /// their link is looked up. When isBeginEdit is true, the editor then opens on navBarItemLink.
    /// </summary>
    internal void LoadPlaylist(List<Song> songs, bool isBeginEdit, AlbumSelection.PlaylistKind playlistKind)
    {
        try
        {
            AlbumSelection playlist = new AlbumSelection(playlistKind);
            playlist.SetReadOnly(false);
            if (songs != null)
            {
                foreach (Song song in songs)
                    playlist.Add(song);
            }

            if (playlistKind == AlbumSelection.PlaylistKind.Local)
            {
                PlaylistStore.Put(playlist.GetId(), playlist);
                // GetId() is parsed as a Guid, so a local playlist id must be in GUID format, or
                // the call throws and is logged.
                AddLocalPlaylistLink(Guid.Parse(playlist.GetId()), StringTable.Get(-1274281583), true, true);
            }
            else
            {
                // Playlists are reloaded only when the server reports success, but the lookup
                // below runs either way.
                if (AuthClient.CreatePlaylist(StringTable.Get(-1274281583), playlist.GetSongs()))
                    AppEvents.ReloadPlaylists();
                // This picks the newest shared playlist carrying the default name, ordered by
                // GetId() descending. First() throws if the server call created none, and the exception is
                // logged here.
                string playlistId = PlaylistStore.GetAll(AlbumSelection.PlaylistKind.Share)
                    .Where(playlist => playlist.GetName() == StringTable.Get(-1274281583))
                    .OrderByDescending(playlist => playlist.GetId())
                    .First().GetId();
                // First throws when no network link carries that id, and the catch then skips
                // opening the editor.
                navBarItemLink = gNetwork.ItemLinks.Cast<NavBarItemLink>().Where(link => (string)link.Item.Tag == playlistId).First();
            }

            if (isBeginEdit)
                BeginEditText();
        }
        catch (Exception ex)
        {
            logger.Log(LogLevel.Error, ex);
        }
    }

    /// <summary>
    /// Puts the new link at the top and keeps the current view and selection.
    /// </summary>
    private void AddNavigationBarLink(Guid id, string caption)
    {
        this.AddLocalPlaylistLink(id, caption, true, true);
    }

    private NavBarViewInfo GetNavBarViewInfo(NavBarControl navControl)
    {
        // Reads a non-public NavBarControl property by reflection. If the property is missing,
        // GetProperty returns null and so does this.
        var navControlProperty = typeof(NavBarControl).GetProperty(StringTable.Get(-1274279368), BindingFlags.NonPublic | BindingFlags.Instance);
        return navControlProperty == null ? null : navControlProperty.GetValue(navControl, null) as NavBarViewInfo;
    }

    /// <summary>
    /// A null view info passes through the cast as null, while any other type throws
    /// InvalidCastException.
    /// </summary>
    private ExplorerBarNavBarViewInfo GetExplorerBarNavBarViewInfo(NavBarControl navControl)
    {
        return (ExplorerBarNavBarViewInfo)GetNavBarViewInfo(navControl);
    }

    /// <summary>
    /// Creates a link whose Tag is the GUID string and stores it in navBarItemLink, so a
    /// BeginEditText that follows edits this link. When isSwitchView is false, the group's
    /// selection is cleared.
    /// </summary>
    private void AddLocalPlaylistLink(Guid id, string caption, bool isSwitchView, bool isFirstPosition)
    {
        try
        {
            if (isFirstPosition)
            {
                //Make it sit where it should by adapting its position in relation to group caption
                var viewInfo = GetExplorerBarNavBarViewInfo(NavPlaylists);
                // Shifts TopY by the gap between the Music group's top and the up button's bottom.
                // Example: top 40 and bottom 16 add 24.
                if (viewInfo != null)
                    viewInfo.TopY += (viewInfo.GetGroupInfo(gMusic).Bounds.Top - viewInfo.UpButtonBounds.Bottom);
                navBarItemLink = gLocalPlaylists.InsertItem(0);
            }
            else
            {
                navBarItemLink = gLocalPlaylists.AddItem();
            }
            if (!isSwitchView)
            {
                gLocalPlaylists.SelectedLink = null;
            }
            navBarItemLink.Item.AppearanceHotTracked.ForeColor = Color.Red;
            navBarItemLink.Item.Caption = caption;
            navBarItemLink.Item.Enabled = true;
            // Guid.ToString() gives the hyphenated lowercase form, and SelectPlaylistById compares
            // against exactly this text.
            navBarItemLink.Item.Tag = id.ToString();
            navBarItemLink.Item.LinkClicked += new NavBarLinkEventHandler(NavBar_Playlist_LinkClicked);
        }
        catch (Exception ex)
        {
            logger.Log(LogLevel.Error, ex);
        }
    }

    /// <summary>
    /// The group active at the time decides the kind: the local group gives Local, and any other
    /// group gives Share, which needs sign-in. LoadPlaylistKind passes isBeginEdit false, so the
    /// editor opens only once, here.
    /// </summary>
    private void NewSongsMenuItem_Click(object sender, ItemClickEventArgs e)
    {
        try
        {
            AlbumSelection.PlaylistKind playlistLocation = (NavPlaylists.ActiveGroup == gLocalPlaylists) ? AlbumSelection.PlaylistKind.Local : AlbumSelection.PlaylistKind.Share;
            if (playlistLocation == AlbumSelection.PlaylistKind.Share && isUserSignedIn() == false)
                    return;
            this.LoadPlaylistKind(playlistLocation);
            
            BeginEditText();
        }
        catch (Exception ex)
        {
            logger.Log(LogLevel.Error, ex);
        }
    }

    /// <summary>
    /// Puts a new TextEdit over the target link's caption. Enter and focus loss commit the text. If
    /// the caption rectangle cannot be read, it is empty and the editor sits at 0,0.
    /// </summary>
    private void BeginEditText()
    {
        try{
            TextEdit tedit = new TextEdit();
            tedit.KeyDown += new KeyEventHandler(tedit_KeyDown);

            if (navBarItemLink.Caption == string.Empty)
                tedit.Text = StringTable.Get(-1274281583);
            else
                tedit.Text = navBarItemLink.Caption;

            tedit.Location = GetNavigationBarItemPoint(navBarItemLink).Location;
            // Setting Parent adds the editor to the nav bar's controls so it is shown over the
            // link.
            tedit.Parent = navBarItemLink.NavBar;
            tedit.Focus();
            tedit.SelectAll();
            tedit.LostFocus += new EventHandler(tedit_LostFocus);
        }
        catch (Exception ex)
        {
            logger.Log(LogLevel.Error, ex);
        }
    }

    /// <summary>
    /// Commits the edited name. Blank or whitespace input falls back to the default name, which is
    /// then used for the renames. The caption is replaced only when the input is not blank.
    /// </summary>
    void tedit_LostFocus(object sender, EventArgs e)
    {
        try
        {
            TextEdit tedit = sender as TextEdit;
            // Hiding and disposing the editor below raise LostFocus again, so it is handled once.
            tedit.LostFocus -= tedit_LostFocus;
            string textOldCopy = navBarItemLink.Caption;
            if (tedit.Text.Trim() == string.Empty)
            {
                tedit.Text = StringTable.Get(-1274281583);
            }
            else
            {
                navBarItemLink.Item.Caption = tedit.Text;
            }

            // The name is saved locally before the server rename. If the server rejects a network
            // rename, the caption and the stored name go back to the old name.
            PlaylistStore.Rename(navBarItemLink.Item.Tag.ToString(), tedit.Text);
            if (navBarItemLink.Group == gNetwork && 
                !AuthClient.RenamePlaylist(navBarItemLink.Item.Tag.ToString(), tedit.Text))
            {
                navBarItemLink.Item.Caption = textOldCopy;
                PlaylistStore.Rename(navBarItemLink.Item.Tag.ToString(), textOldCopy);
            }

            // Raises the change event again so subscribers get the playlist under its new name.
            NavPlaylists_LinkClick(navBarItemLink.Item);
            tedit.Visible = false;
            tedit.Dispose();
        }
        catch (Exception ex)
        {
            logger.Log(LogLevel.Error, ex);
        }
    }

    /// <summary>
    /// Any exception, including a parent form that is not a MainForm, is logged and counts as not
    /// signed in.
    /// </summary>
    private bool isUserSignedIn()
    {
        try
        {
            // Sign-in is decided by PlaybackBar.IsMuted(). When it is false, the main form shows
            // the link notice and the method returns false so the caller stops.
            if (!PlaybackBar.IsMuted())
            {
                MainForm main = this.ParentForm as MainForm;
                main.ShowLinkNotice();
                return false;
            }
            return true;
        }catch(Exception ex){
            logger.Log(LogLevel.Error, ex);
            return false;            
        }
    }

    /// <summary>
    /// Runs in order: sign-in, confirmation, a read-only check on shared playlists, then the store
    /// delete. The link is taken out of its group only when PlaylistStore.Delete returns true.
    /// </summary>
    private void Delete_Click(object sender, ItemClickEventArgs e)
    {
        try
        {
            if (!isUserSignedIn())
                return;

            string playlistId = navBarItemLink.Item.Tag.ToString();
            AlbumSelection contentPlaylist = PlaylistStore.Get(playlistId);
            string playlistNameCopy = contentPlaylist.GetName();

            if (XtraMessageBox.Show(StringTable.Get(-1274279383) + playlistNameCopy, StringTable.Get(-1274279304), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                return;

            if (contentPlaylist.GetKind() == AlbumSelection.PlaylistKind.Share && contentPlaylist.IsReadOnly())
                XtraMessageBox.Show(string.Format(StringTable.Get(-1274279329), contentPlaylist.GetOwner()), StringTable.Get(-1274279256), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            else
            {
                if (PlaylistStore.Delete(contentPlaylist))
                {
                    if (contentPlaylist.GetKind() == AlbumSelection.PlaylistKind.Share)
                    {
                        gNetwork.ItemLinks.Remove(navBarItemLink);
                    }
                    else if (contentPlaylist.GetKind() == AlbumSelection.PlaylistKind.Local)
                    {
                        gLocalPlaylists.ItemLinks.Remove(navBarItemLink);
                    }
                }
            }

        }catch(Exception ex){
            logger.Log(LogLevel.Error, ex);            
        }
    }

    /// <summary>
    /// Commits happen later, in tedit_KeyDown or tedit_LostFocus.
    /// </summary>
    private void Rename_Click(object sender, ItemClickEventArgs e)
    {
        if (!isUserSignedIn())
            return;

        BeginEditText();
    }

    /// <summary>
    /// Enter with any non-empty text, whitespace included, sets the caption and removes the editor.
    /// Store and server renames are done only in tedit_LostFocus.
    /// </summary>
    void tedit_KeyDown(object sender, KeyEventArgs e)
    {
        try
        {
            if (e.KeyCode == Keys.Return)
            {
                TextEdit tedit = sender as TextEdit;
                if (tedit.Text == string.Empty)
                    return;

                navBarItemLink.Item.Caption = tedit.Text;
                tedit.Visible = false;
                tedit.Dispose();
            }
        }
        catch (Exception ex)
        {
            logger.Log(LogLevel.Error, ex);
        }
    }

    /// <summary>
    /// Wired to MouseUp in the designer code and acts on the right button only. The screen position
    /// is converted to client coordinates for the hit test. The caption and link cases each set
    /// every menu item's visibility, because one popup serves both.
    /// </summary>
    private void GroupSelectionMouseDown(object sender, MouseEventArgs e)
    {
        try
        {
            if (e.Button == MouseButtons.Right)
            {
                Point point = Control.MousePosition;
                NavBarControl navBar = sender as NavBarControl;
                NavBarHitInfo hitInfo = navBar.CalcHitInfo(navBar.PointToClient(point));

                // Hits in the Music group open no menu, so navBarItemLink is never set to a Music
                // link here.
                if (hitInfo.InGroup
                    && hitInfo.Group != gLocalPlaylists
                    && hitInfo.Group != gNetwork)
                    return;

                switch (hitInfo.HitTest)
                {
                    case NavBarHitTest.GroupCaption:
                        newSongsMenuItem.Visibility = BarItemVisibility.Always;
                        delete.Visibility = BarItemVisibility.Never;
                        rename.Visibility = BarItemVisibility.Never;
                        convert.Visibility = BarItemVisibility.Never;
                        networkPlaylistToNetwork.Visibility = (hitInfo.Group == gNetwork) ? 
                                                    BarItemVisibility.Always : BarItemVisibility.Never;
                        this.popupMenu1.ShowPopup(point);
                        break;
                    case NavBarHitTest.Link:
                        // The playlist is shown and becomes the target of Delete, Rename and
                        // editing before the menu appears.
                        NavPlaylists_LinkClick(hitInfo.Link.Item);
                        hitInfo.Group.SelectedLink = hitInfo.Link;
                        navBarItemLink = hitInfo.Link;

                        newSongsMenuItem.Visibility = BarItemVisibility.Never;
                        delete.Visibility = BarItemVisibility.Always;
                        rename.Visibility = BarItemVisibility.Always;
                        convert.Visibility = BarItemVisibility.Always;
                        convert.Caption = (hitInfo.Group == gNetwork) ? "Copy to Local" : "Copy to Network";
                        networkPlaylistToNetwork.Visibility = BarItemVisibility.Never;

                        this.popupMenu1.ShowPopup(point);
                        break;
                }
                // NewSongsMenuItem_Click reads ActiveGroup to choose between Local and Share. For
                // hit tests other than the two cases, no menu opens, but this still runs.
                NavPlaylists.ActiveGroup = hitInfo.Group;
            }
        }
        catch (Exception ex)
        {
            logger.Log(LogLevel.Error, ex);
        }
    }

    /// <summary>
    /// Reads the same non-public view info as GetNavBarViewInfo. Any failure is logged and returns
    /// an empty rectangle at 0,0.
    /// </summary>
    private Rectangle GetNavigationBarItemPoint(NavBarItemLink navBarItemLink)
    {
        Rectangle rect = new Rectangle();
        try
        {
            NavBarControl navbar = navBarItemLink.NavBar;
            var property = navbar.GetType().GetProperty(StringTable.Get(-1274279368), BindingFlags.NonPublic | BindingFlags.Instance);

            var viewInfo = property.GetValue(navbar, null) as NavBarViewInfo;

            NavLinkInfoArgs linkInfo = viewInfo.GetLinkInfo(navBarItemLink);

            rect = linkInfo.CaptionRectangle;
        }
        catch (Exception ex)
        {
            logger.Log(LogLevel.Error, ex);
        }
        return rect;
    }

    private void NavPlaylists_DragDrop(object sender, DragEventArgs e)
    {
        try{
        Point point = Control.MousePosition;
        NavBarControl navbar = sender as NavBarControl;
        NavBarHitInfo hitinfo = navbar.CalcHitInfo(navbar.PointToClient(point));
        // Drops outside a link, and payloads without selected songs, are ignored.
        if (hitinfo.InLink)
        {
            var linkTo = hitinfo.Link;
            string playlistId = linkTo.Item.Tag as string;

            Periscope.CustomHitInfo customHitInfo = e.Data.GetData(typeof(Periscope.CustomHitInfo)) as Periscope.CustomHitInfo;
            if (customHitInfo == null || customHitInfo.SelectedSongs == null || customHitInfo.SelectedSongs.Count() == 0)
                return;

            // The target playlist is found by the dropped-on link's Tag.
            PlaylistStore.AddSongs(customHitInfo.SelectedSongs, PlaylistStore.Get(playlistId), false);
        }
        }
            catch(Exception ex){
            logger.Log(LogLevel.Error, ex);
        }
    }

    /// <summary>
    /// Local playlists are copied to the network by name, and Share playlists are copied to local
    /// by id, both with ordered songs. Other kinds do nothing.
    /// </summary>
    private void Convert_Click(object sender, ItemClickEventArgs e)
    {
        try
        {
            if (!isUserSignedIn())
                return;

            // Conversion works on the playlist held in SharedState.GetCurrent(), not on the link
            // that was right-clicked.
            if (SharedState.GetCurrent().GetKind() == AlbumSelection.PlaylistKind.Local) //Convert to network
                AppEvents.CopyToNetwork(SharedState.GetCurrent().GetName(), SharedState.GetCurrent().GetOrderedSongs());
            else if (SharedState.GetCurrent().GetKind() == AlbumSelection.PlaylistKind.Share)//Convert to local
                AppEvents.CopyToLocal(SharedState.GetCurrent().GetId(), SharedState.GetCurrent().GetOrderedSongs());
        }
        catch (Exception ex)
        {
            logger.Log(LogLevel.Error, ex);
        }
    }

    /// <summary>
    /// The menu item is made visible only by a right-click on the network group caption.
    /// </summary>
    private void NetworkPlaylistToNetwork_Click(object sender, ItemClickEventArgs e)
    {
        try
        {
            // Network links and stored shared playlists are cleared first.
            // AppEvents.ReloadPlaylistsInBackground() is then expected to add them again through the
            // refresh callback.
            ClearSavedPlaylists();
            AppEvents.ReloadPlaylistsInBackground();
        }
        catch (Exception ex)
        {
            logger.Log(LogLevel.Error, ex);
        }
    }

    #endregion ContextMenu

    /// <summary>
    /// components owns the popup menu and bar manager, which are created with it, so disposing it
    /// releases both.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// The Music group's link order puts Library at index 0, and the network handler relies on
    /// that. MouseUp is routed to GroupSelectionMouseDown, and the fixed items get their click
    /// handlers here.
    /// </summary>
    private void InitializeComponent()
    {
        this.components = new System.ComponentModel.Container();
        this.NavPlaylists = new ExplorerNavBar();
        this.gMusic = new DevExpress.XtraNavBar.NavBarGroup();
        this.nbiLibrary = new DevExpress.XtraNavBar.NavBarItem();
        this.nbiCurrentlyPlaying = new DevExpress.XtraNavBar.NavBarItem();
        this.nbiNetworkPlaylist = new DevExpress.XtraNavBar.NavBarItem();
        this.gLocalPlaylists = new DevExpress.XtraNavBar.NavBarGroup();
        this.gNetwork = new DevExpress.XtraNavBar.NavBarGroup();
        this.popupMenu1 = new DevExpress.XtraBars.PopupMenu(this.components);
        this.newSongsMenuItem = new DevExpress.XtraBars.BarButtonItem();
        this.delete = new DevExpress.XtraBars.BarButtonItem();
        this.rename = new DevExpress.XtraBars.BarButtonItem();
        this.convert = new DevExpress.XtraBars.BarButtonItem();
        this.barManager1 = new DevExpress.XtraBars.BarManager(this.components);
        this.barDockControl1 = new DevExpress.XtraBars.BarDockControl();
        this.barDockControl2 = new DevExpress.XtraBars.BarDockControl();
        this.barDockControl3 = new DevExpress.XtraBars.BarDockControl();
        this.barDockControl4 = new DevExpress.XtraBars.BarDockControl();
        this.buttonPlaylistTitle = new DevExpress.XtraBars.BarStaticItem();
        this.networkPlaylistToNetwork = new DevExpress.XtraBars.BarButtonItem();
        ((System.ComponentModel.ISupportInitialize)(this.NavPlaylists)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.popupMenu1)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.barManager1)).BeginInit();
        this.SuspendLayout();
        // 
        // NavPlaylists
        // 
        this.NavPlaylists.ActiveGroup = this.gMusic;
        this.NavPlaylists.AllowSelectedLink = true;
        this.NavPlaylists.Appearance.ItemPressed.Font = new System.Drawing.Font("Segoe UI", 8.25F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline))));
        this.NavPlaylists.Appearance.ItemPressed.Options.UseFont = true;
        this.NavPlaylists.Dock = System.Windows.Forms.DockStyle.Fill;
        this.NavPlaylists.DragDropFlags = DevExpress.XtraNavBar.NavBarDragDrop.Default;
        this.NavPlaylists.ExplorerBarShowGroupButtons = false;
        this.NavPlaylists.Groups.AddRange(new DevExpress.XtraNavBar.NavBarGroup[] {
        this.gMusic,
        this.gLocalPlaylists,
        this.gNetwork});
        this.NavPlaylists.Items.AddRange(new DevExpress.XtraNavBar.NavBarItem[] {
        this.nbiLibrary,
        this.nbiCurrentlyPlaying,
        this.nbiNetworkPlaylist});
        this.NavPlaylists.LinkInterval = 10;
        this.NavPlaylists.Location = new System.Drawing.Point(0, 0);
        this.NavPlaylists.Name = "NavPlaylists";
        this.NavPlaylists.OptionsNavPane.ExpandedWidth = 130;
        this.NavPlaylists.Size = new System.Drawing.Size(208, 396);
        this.NavPlaylists.StoreDefaultPaintStyleName = true;
        this.NavPlaylists.TabIndex = 4;
        this.NavPlaylists.Text = "NavPlaylists";
        this.NavPlaylists.DragDrop += new System.Windows.Forms.DragEventHandler(this.NavPlaylists_DragDrop);
        this.NavPlaylists.MouseUp += new System.Windows.Forms.MouseEventHandler(this.GroupSelectionMouseDown);
        // 
        // gMusic
        // 
        this.gMusic.Caption = "Music";
        this.gMusic.Expanded = true;
        this.gMusic.GroupStyle = DevExpress.XtraNavBar.NavBarGroupStyle.LargeIconsList;
        this.gMusic.ItemLinks.AddRange(new DevExpress.XtraNavBar.NavBarItemLink[] {
        new DevExpress.XtraNavBar.NavBarItemLink(this.nbiLibrary),
        new DevExpress.XtraNavBar.NavBarItemLink(this.nbiCurrentlyPlaying),
        new DevExpress.XtraNavBar.NavBarItemLink(this.nbiNetworkPlaylist)});
        this.gMusic.LargeImage = IconResources.xx();
        this.gMusic.Name = "gMusic";
        this.gMusic.SelectedLinkIndex = 2;
        // 
        // nbiLibrary
        // 
        this.nbiLibrary.Caption = "Library";
        this.nbiLibrary.LargeImage = IconResources.xf();
        this.nbiLibrary.Name = "nbiLibrary";
        this.nbiLibrary.LinkClicked += new DevExpress.XtraNavBar.NavBarLinkEventHandler(this.NavBar_Library_LinkPressed);
        // 
        // nbiCurrentlyPlaying
        // 
        this.nbiCurrentlyPlaying.Caption = "Currently Playing";
        this.nbiCurrentlyPlaying.LargeImage = IconResources.xo();
        this.nbiCurrentlyPlaying.Name = "nbiCurrentlyPlaying";
        this.nbiCurrentlyPlaying.LinkClicked += new DevExpress.XtraNavBar.NavBarLinkEventHandler(this.NavBar_CurrentlyPlaying_LinkPressed);
        // 
        // nbiNetworkPlaylist
        // 
        this.nbiNetworkPlaylist.Caption = "<NET> Playlist";
        this.nbiNetworkPlaylist.LargeImage = IconResources.aqb();
        this.nbiNetworkPlaylist.Name = "nbiNetworkPlaylist";
        this.nbiNetworkPlaylist.LinkClicked += new DevExpress.XtraNavBar.NavBarLinkEventHandler(this.NavBar_NetworkPlaylist_LinkPressed);
        // 
        // gLocalPlaylists
        // 
        this.gLocalPlaylists.Caption = "Playlist";
        this.gLocalPlaylists.DragDropFlags = DevExpress.XtraNavBar.NavBarDragDrop.AllowOuterDrop;
        this.gLocalPlaylists.Expanded = true;
        this.gLocalPlaylists.GroupCaptionUseImage = DevExpress.XtraNavBar.NavBarImage.Small;
        this.gLocalPlaylists.GroupStyle = DevExpress.XtraNavBar.NavBarGroupStyle.SmallIconsList;
        this.gLocalPlaylists.Name = "gLocalPlaylists";
        // 
        // gNetwork
        // 
        this.gNetwork.Caption = "Network Playlist";
        this.gNetwork.Expanded = true;
        this.gNetwork.GroupCaptionUseImage = DevExpress.XtraNavBar.NavBarImage.Small;
        this.gNetwork.GroupStyle = DevExpress.XtraNavBar.NavBarGroupStyle.SmallIconsList;
        this.gNetwork.LargeImage = IconResources.yf();
        this.gNetwork.Name = "gNetwork";
        // 
        // popupMenu1
        // 
        this.popupMenu1.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
        new DevExpress.XtraBars.LinkPersistInfo(this.newSongsMenuItem),
        new DevExpress.XtraBars.LinkPersistInfo(this.delete),
        new DevExpress.XtraBars.LinkPersistInfo(this.rename, true),
        new DevExpress.XtraBars.LinkPersistInfo(this.convert, true),
        new DevExpress.XtraBars.LinkPersistInfo(this.networkPlaylistToNetwork)});
        this.popupMenu1.Manager = this.barManager1;
        this.popupMenu1.Name = "popupMenu1";
        // 
        // newSongsMenuItem
        // 
        this.newSongsMenuItem.Caption = "New";
        this.newSongsMenuItem.Id = 1;
        this.newSongsMenuItem.Name = "newSongsMenuItem";
        this.newSongsMenuItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.NewSongsMenuItem_Click);
        // 
        // delete
        // 
        this.delete.Caption = "Delete";
        this.delete.Id = 2;
        this.delete.Name = "delete";
        this.delete.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.Delete_Click);
        // 
        // rename
        // 
        this.rename.Caption = "Rename";
        this.rename.Id = 3;
        this.rename.Name = "rename";
        this.rename.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.Rename_Click);
        // 
        // convert
        // 
        this.convert.Caption = "Convert to Network";
        this.convert.Id = 5;
        this.convert.Name = "convert";
        this.convert.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.Convert_Click);
        // 
        // barManager1
        // 
        this.barManager1.DockControls.Add(this.barDockControl1);
        this.barManager1.DockControls.Add(this.barDockControl2);
        this.barManager1.DockControls.Add(this.barDockControl3);
        this.barManager1.DockControls.Add(this.barDockControl4);
        this.barManager1.Form = this;
        this.barManager1.Items.AddRange(new DevExpress.XtraBars.BarItem[] {
        this.newSongsMenuItem,
        this.delete,
        this.rename,
        this.buttonPlaylistTitle,
        this.convert,
        this.networkPlaylistToNetwork});
        this.barManager1.MaxItemId = 7;
        // 
        // barDockControl1
        // 
        this.barDockControl1.CausesValidation = false;
        this.barDockControl1.Dock = System.Windows.Forms.DockStyle.Top;
        this.barDockControl1.Location = new System.Drawing.Point(0, 0);
        this.barDockControl1.Size = new System.Drawing.Size(208, 0);
        // 
        // barDockControl2
        // 
        this.barDockControl2.CausesValidation = false;
        this.barDockControl2.Dock = System.Windows.Forms.DockStyle.Bottom;
        this.barDockControl2.Location = new System.Drawing.Point(0, 396);
        this.barDockControl2.Size = new System.Drawing.Size(208, 0);
        // 
        // barDockControl3
        // 
        this.barDockControl3.CausesValidation = false;
        this.barDockControl3.Dock = System.Windows.Forms.DockStyle.Left;
        this.barDockControl3.Location = new System.Drawing.Point(0, 0);
        this.barDockControl3.Size = new System.Drawing.Size(0, 396);
        // 
        // barDockControl4
        // 
        this.barDockControl4.CausesValidation = false;
        this.barDockControl4.Dock = System.Windows.Forms.DockStyle.Right;
        this.barDockControl4.Location = new System.Drawing.Point(208, 0);
        this.barDockControl4.Size = new System.Drawing.Size(0, 396);
        // 
        // buttonPlaylistTitle
        // 
        this.buttonPlaylistTitle.Caption = "Playlist";
        this.buttonPlaylistTitle.Id = 4;
        this.buttonPlaylistTitle.Name = "buttonPlaylistTitle";
        this.buttonPlaylistTitle.TextAlignment = System.Drawing.StringAlignment.Near;
        // 
        // networkPlaylistToNetwork
        // 
        this.networkPlaylistToNetwork.Caption = "Convert To...";
        this.networkPlaylistToNetwork.Id = 6;
        this.networkPlaylistToNetwork.Name = "networkPlaylistToNetwork";
        this.networkPlaylistToNetwork.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.NetworkPlaylistToNetwork_Click);
        // 
        // PlaylistsView
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this.NavPlaylists);
        this.Controls.Add(this.barDockControl3);
        this.Controls.Add(this.barDockControl4);
        this.Controls.Add(this.barDockControl2);
        this.Controls.Add(this.barDockControl1);
        this.Name = "PlaylistsView";
        this.Size = new System.Drawing.Size(208, 396);
        this.Load += new System.EventHandler(this.UserView_Load);
        ((System.ComponentModel.ISupportInitialize)(this.NavPlaylists)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.popupMenu1)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.barManager1)).EndInit();
        this.ResumeLayout(false);

    }

    /// <summary>
    /// Container for the popup menu and bar manager, released in Dispose.
    /// </summary>
    private System.ComponentModel.IContainer components = null;
    /// <summary>
    /// Its view info is read by reflection to position the name editor and new local links.
    /// </summary>
    private ExplorerNavBar NavPlaylists;
    private DevExpress.XtraNavBar.NavBarItem nbiLibrary;
    private DevExpress.XtraNavBar.NavBarItem nbiCurrentlyPlaying;
    /// <summary>
    /// Holds local playlist links tagged with GUID strings.
    /// </summary>
    private DevExpress.XtraNavBar.NavBarGroup gLocalPlaylists;
    /// <summary>
    /// One menu for group captions and links, with item visibility reset on each right-click.
    /// </summary>
    private DevExpress.XtraBars.PopupMenu popupMenu1;
    private DevExpress.XtraBars.BarManager barManager1;
    private DevExpress.XtraBars.BarDockControl barDockControl1;
    private DevExpress.XtraBars.BarDockControl barDockControl2;
    private DevExpress.XtraBars.BarDockControl barDockControl3;
    private DevExpress.XtraBars.BarDockControl barDockControl4;
    private DevExpress.XtraBars.BarButtonItem newSongsMenuItem;
    /// <summary>
    /// Fixed entries; only its link 0 is reached by index.
    /// </summary>
    private DevExpress.XtraNavBar.NavBarGroup gMusic;
    /// <summary>
    /// Holds shared playlist links tagged with playlist ids. ClearSavedPlaylists empties it.
    /// </summary>
    private DevExpress.XtraNavBar.NavBarGroup gNetwork;
    private DevExpress.XtraBars.BarButtonItem delete;
    private DevExpress.XtraBars.BarButtonItem rename;
    private DevExpress.XtraBars.BarStaticItem buttonPlaylistTitle;
    private DevExpress.XtraNavBar.NavBarItem nbiNetworkPlaylist;
    private DevExpress.XtraBars.BarButtonItem convert;
    private DevExpress.XtraBars.BarButtonItem networkPlaylistToNetwork;
}
