/*
 * Plays songs in a playback bar and shows their title, artist, cover, elapsed and remaining time,
 * either locally through the BASS audio engine or by sending commands to a remote player through
 * AuthClient. InitializeEngine must run before any playback: it sets up BASS, reads the system
 * volume and creates the timer whose ticks drive UpdateLocalProgress or UpdateRemoteProgress.
 * PlaySong stops the previous stream, then opens the song from the song cache or from a stream
 * URL, and may write the downloaded bytes into the cache through OnDownloadData. When a track ends
 * or the user skips, StopStream runs and the registered track-skip handlers are asked for the next
 * song. The current song and the muted flag are static, so every instance shares them.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;
using DevExpress.XtraEditors;
using Periscope.Properties;
using Un4seen.Bass;

public sealed class PlaybackBar : DevExpress.XtraEditors.XtraUserControl
{
	/// <summary>
	/// Invoked from OnModeButtonClick with the mode that matches the clicked mode button.
	/// </summary>
	internal delegate void ModeHandler(PlaybackModes.PlaybackMode mode);
	
	/// <summary>
	/// Receives the song that was current and the wanted direction. End of track always passes
	/// Next; RequestTrack passes the direction it was given.
	/// </summary>
	public delegate void TrackSkipHandler(Song song, PlaybackBar.TrackDirection direction);
	
	public enum TrackDirection : int
	{
		Next = 1,
		Prev = -1
	}
	
	/// <summary>
	/// Timer interval in milliseconds. Display updates happen on every fifth tick, so 5 × 50 = 250
	/// ms per update, which matches the 250 ms step of the remote position.
	/// </summary>
	private int updatePeriod = 50;
	private PlaybackBar.TrackSkipHandler trackSkipHandler;
	private PlaybackBar.ModeHandler modeHandler;
	private Un4seen.Bass.BASSTimer updateTimer;
	private int stream;
	private bool engineReady;
	/// <summary>
	/// Volume on a 0 to 1000 scale. It is divided by 1000 to get the 0 to 1 level passed to the
	/// engine.
	/// </summary>
	private int volume;
	/// <summary>
	/// Set while a tick runs, so a tick that arrives before the previous one finishes is skipped.
	/// </summary>
	private bool inTick;
	private int tickCounter;
	/// <summary>
	/// Set by UpdateRemoteProgress once the estimated position passes the song's duration. The next
	/// tick then takes the end-of-track branch.
	/// </summary>
	private bool playbackFinished;
	/// <summary>
	/// Estimated milliseconds into the remote song. It is counted here from ticks rather than read
	/// back from the remote player.
	/// </summary>
	private int remotePosition;
	private bool remotePlaying;
	/// <summary>
	/// These three flags are reset in PlaySong, so each sharing action fires at most once per song.
	/// </summary>
	private bool scrobbled;
	private bool tweeted;
	private bool posted;
	/// <summary>
	/// Tick processing time measured by the stopwatch in UpdateRemoteProgress, added to the remote
	/// position in whole 250 ms blocks.
	/// </summary>
	private long elapsedMilliseconds;
	private bool paused;
	/// <summary>
	/// Open only while a download is being written to the cache; null at other times.
	/// </summary>
	private System.IO.FileStream cacheFile;
	private Un4seen.Bass.DOWNLOADPROC downloadProc;
	/// <summary>
	/// Reused between download chunks and only reallocated when a chunk is larger than the buffer.
	/// </summary>
	private byte[] downloadBuffer;
	/// <summary>
	/// Captured on the first chunk, so finishing the download refers to this song even if the
	/// current song has changed since.
	/// </summary>
	private Song cachingSong;
	/// <summary>
	/// Set by StopStream when a stream is freed mid-download; read by OnDownloadData and Shutdown.
	/// </summary>
	private bool downloadIncomplete;
	private System.ComponentModel.IContainer components;
	private System.Windows.Forms.TableLayoutPanel layoutTable;
	private System.Windows.Forms.PictureBox coverPicture;
	private System.Windows.Forms.TableLayoutPanel infoTable;
	private System.Windows.Forms.TableLayoutPanel progressTable;
	private DevExpress.XtraEditors.LabelControl elapsedLabel;
	private DevExpress.XtraEditors.LabelControl remainingLabel;
	private DevExpress.XtraEditors.PanelControl titlePanel;
	private System.Windows.Forms.TableLayoutPanel titleTable;
	private DevExpress.XtraEditors.LabelControl artistLabel;
	private DevExpress.XtraEditors.LabelControl titleLabel;
	private DevExpress.XtraEditors.PanelControl controlsPanel;
	private DevExpress.XtraEditors.PanelControl transportPanel;
	private DevExpress.XtraEditors.ProgressBarControl progressBar;
	private System.Windows.Forms.TableLayoutPanel modeTable;
	private DevExpress.XtraEditors.CheckButton pauseModeButton;
	private DevExpress.XtraEditors.CheckButton stopModeButton;
	private DevExpress.XtraEditors.CheckButton playModeButton;
	private DevExpress.Utils.ToolTipController toolTipController;
	private DevExpress.XtraEditors.SimpleButton playButton;
	private DevExpress.XtraEditors.SimpleButton nextButton;
	private DevExpress.XtraEditors.SimpleButton pauseButton;
	private DevExpress.XtraEditors.SimpleButton expandButton;
	private DevExpress.XtraEditors.SimpleButton previousButton;
	private DevExpress.XtraEditors.PanelControl sharePanel;
	private ShareControl shareControl;
	private static Song currentSong;
	private static bool muted;
	private bool expanded;
	/// <summary>
	/// Passed with the song id when asking for a stream URL.
	/// </summary>
	private int startOffset;
	private bool remoteMode;
	private bool muteActive;
	private double playbackSeconds;
	
	public PlaybackBar()
	{
		this.InitializeComponent();
	}
	
	/// <summary>
	/// Adds the handler without a lock. It combines a snapshot of the field with the handler, and
	/// CompareExchange installs the result only if the field still holds that snapshot. Otherwise
	/// it retries with the newer value, so concurrent adds are not lost.
	/// </summary>
	public void AddTrackSkipHandler(PlaybackBar.TrackSkipHandler handler)
	{
		PlaybackBar.TrackSkipHandler current = this.trackSkipHandler;
		PlaybackBar.TrackSkipHandler previous;
		do
		{
			previous = current;
			PlaybackBar.TrackSkipHandler combined = (PlaybackBar.TrackSkipHandler)System.Delegate.Combine(previous, handler);
			current = System.Threading.Interlocked.CompareExchange<PlaybackBar.TrackSkipHandler>(ref this.trackSkipHandler, combined, previous);
		}while ((object)current != (object)previous);
	}
	
	/// <summary>
	/// Uses the same retry loop as AddTrackSkipHandler. Removing a handler that is not registered
	/// leaves the list unchanged.
	/// </summary>
	public void RemoveTrackSkipHandler(PlaybackBar.TrackSkipHandler handler)
	{
		PlaybackBar.TrackSkipHandler current = this.trackSkipHandler;
		PlaybackBar.TrackSkipHandler previous;
		do
		{
			previous = current;
			PlaybackBar.TrackSkipHandler remaining = (PlaybackBar.TrackSkipHandler)System.Delegate.Remove(previous, handler);
			current = System.Threading.Interlocked.CompareExchange<PlaybackBar.TrackSkipHandler>(ref this.trackSkipHandler, remaining, previous);
		}while ((object)current != (object)previous);
	}
	
	/// <summary>
	/// Uses the same lock-free combine-and-retry loop as AddTrackSkipHandler.
	/// </summary>
	internal void AddModeHandler(PlaybackBar.ModeHandler handler)
	{
		PlaybackBar.ModeHandler current = this.modeHandler;
		PlaybackBar.ModeHandler previous;
		do
		{
			previous = current;
			PlaybackBar.ModeHandler combined = (PlaybackBar.ModeHandler)System.Delegate.Combine(previous, handler);
			current = System.Threading.Interlocked.CompareExchange<PlaybackBar.ModeHandler>(ref this.modeHandler, combined, previous);
		}while ((object)current != (object)previous);
	}
	
	internal void RemoveModeHandler(PlaybackBar.ModeHandler handler)
	{
		PlaybackBar.ModeHandler current = this.modeHandler;
		PlaybackBar.ModeHandler previous;
		do
		{
			previous = current;
			PlaybackBar.ModeHandler remaining = (PlaybackBar.ModeHandler)System.Delegate.Remove(previous, handler);
			current = System.Threading.Interlocked.CompareExchange<PlaybackBar.ModeHandler>(ref this.modeHandler, remaining, previous);
		}while ((object)current != (object)previous);
	}
	
	public static Song GetCurrentSong()
	{
		return PlaybackBar.currentSong;
	}
	
	private static void SetCurrentSong(Song song)
	{
		PlaybackBar.currentSong = song;
	}
	
	public static bool IsMuted()
	{
		return PlaybackBar.muted;
	}
	
	public static void SetMuted(bool value)
	{
		PlaybackBar.muted = value;
	}
	
	public bool IsExpanded()
	{
		return this.expanded;
	}
	
	private void SetExpanded(bool value)
	{
		this.expanded = value;
	}
	
	public System.Drawing.Image GetCoverImage()
	{
		return this.coverPicture.Image;
	}
	
	public int GetStartOffset()
	{
		return this.startOffset;
	}
	
	public void SetStartOffset(int value)
	{
		this.startOffset = value;
	}
	
	public bool IsRemoteMode()
	{
		return this.remoteMode;
	}
	
	private void SetRemoteMode(bool value)
	{
		this.remoteMode = value;
	}
	
	public bool IsMuteActive()
	{
		return this.muteActive;
	}
	
	private void SetMuteActive(bool value)
	{
		this.muteActive = value;
	}
	
	public double GetPlaybackSeconds()
	{
		return this.playbackSeconds;
	}
	
	private void SetPlaybackSeconds(double value)
	{
		this.playbackSeconds = value;
	}
	
	public int GetVolume()
	{
		return this.volume;
	}
	
	/// <summary>
	/// Goes through ApplyVolume, so values outside 0 to 1000 and calls made before InitializeEngine
	/// are ignored.
	/// </summary>
	public void SetVolume(int value)
	{
		this.ApplyVolume(value);
	}
	
	/// <summary>
	/// Disposes only the designer components. Engine state and event subscriptions are released
	/// separately by Shutdown.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (disposing && this.components != null)
		{
			this.components.Dispose();
		}
		base.Dispose(disposing);
	}
	
	/// <summary>
	/// StopStream runs first because it decides downloadIncomplete for the stream it frees, and
	/// that flag is checked next.
	/// </summary>
	public void Shutdown()
	{
		this.StopStream();
		// A song that was still downloading when the player closed is removed from the cache, so
		// that a partial file is not kept.
		if (this.downloadIncomplete)
		{
			SongCache.RemoveSong(PlaybackBar.GetCurrentSong());
		}
		AppEvents.Unsubscribe(new AppEvents.PlayerEventHandler(this.SetCoverImage));
		this.updateTimer.Tick -= new System.EventHandler(this.OnTimerTick);
	}
	
	/// <summary>
	/// Steps by 100 on the 0 to 1000 scale and clamps. For example, 950 becomes Min(1000, 1050) =
	/// 1000.
	/// </summary>
	public void VolumeUp()
	{
		int newVolume = System.Math.Min(1000, this.GetVolume() + 100);
		this.ApplyVolume(newVolume);
	}
	
	/// <summary>
	/// For example, 50 becomes Max(0, -50) = 0.
	/// </summary>
	public void VolumeDown()
	{
		int newVolume = System.Math.Max(0, this.GetVolume() - 100);
		this.ApplyVolume(newVolume);
	}
	
	private void ApplyVolume(int newVolume)
	{
		this.ApplyVolume(newVolume, true);
	}
	
	/// <summary>
	/// Does nothing before the engine is ready or when the value is outside 0 to 1000. When
	/// overrideVolume is false the level is applied but not stored, so muting plays at 0 and keeps
	/// the saved volume for unmute. For example, 750 gives a level of 0.75, which is sent as remote
	/// gain in remote mode and otherwise set as the BASS output volume.
	/// </summary>
	private void ApplyVolume(int newVolume, bool overrideVolume)
	{
		if (!this.engineReady || newVolume < 0 || newVolume > 1000)
		{
			return;
		}
		if (overrideVolume)
		{
			this.volume = newVolume;
		}
		float level = newVolume / 1000f;
		if (this.IsRemoteMode())
		{
			AuthClient.SetRemoteGain(level);
		}
		else
		{
			Un4seen.Bass.Bass.BASS_SetVolume(level);
		}
	}
	
	/// <summary>
	/// Unmuting reapplies the stored volume, which muting left unchanged.
	/// </summary>
	public void ToggleMute(bool mute)
	{
		if (mute)
		{
			this.SetMuteActive(true);
			this.ApplyVolume(0, false);
		}
		else
		{
			this.SetMuteActive(false);
			this.ApplyVolume(this.volume);
		}
	}
	
	/// <summary>
	/// The stream is stopped before the flag changes, so the stop goes to the side that was
	/// playing, including the remote stop command.
	/// </summary>
	public void SetRemoteModeAndStop(bool value)
	{
		this.StopStream();
		this.SetRemoteMode(value);
	}
	
	/// <summary>
	/// Must run once before playback; its argument only seeds the static muted flag. It initialises
	/// BASS on the default device (-1) at 44100 Hz and loads plugins from the executable's folder.
	/// The system volume is scaled to the 0 to 1000 range, so 0.8 becomes 800. engineReady is set
	/// last, so ApplyVolume ignores calls until setup is done. The pause mode button's click is
	/// wired here; InitializeComponent wires only the stop and play mode buttons.
	/// </summary>
	public void InitializeEngine(bool value)
	{
		this.paused = true;
		AppEvents.Subscribe(new AppEvents.PlayerEventHandler(this.SetCoverImage));
		this.pauseModeButton.Click += new System.EventHandler(this.OnModeButtonClick);
		PlaybackBar.SetMuted(value);
		this.ResetDisplay();
		Un4seen.Bass.BassNet.Registration(StringTable.Get(-1274270079), StringTable.Get(-1274269978));
		Un4seen.Bass.Bass.BASS_Init(-1, 44100, Un4seen.Bass.BASSInit.BASS_DEVICE_DEFAULT, System.IntPtr.Zero);
		Un4seen.Bass.Bass.BASS_PluginLoadDirectory(System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath));
		float systemVolume = Un4seen.Bass.Bass.BASS_GetVolume();
		this.volume = System.Convert.ToInt32(systemVolume * 1000f);
		this.updateTimer = new Un4seen.Bass.BASSTimer(this.updatePeriod);
		this.updateTimer.Tick += new System.EventHandler(this.OnTimerTick);
		this.engineReady = true;
	}
	
	/// <summary>
	/// May be raised off the UI thread, so the call is re-posted through Invoke before any control
	/// is touched. A null image leaves the previous cover in place.
	/// </summary>
	private void SetCoverImage(Song song, System.Drawing.Image image)
	{
		if (base.InvokeRequired)
		{
			this.Invoke(new System.Action<Song, System.Drawing.Image>(this.SetCoverImage), song, image);
			return;
		}
		if (image != null)
		{
			this.coverPicture.Image = image;
			this.coverPicture.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
		}
	}
	
	private void OnTimerTick(object sender, System.EventArgs e)
	{
		if (this.inTick)
		{
			return;
		}
		this.inTick = true;
		if (this.IsRemoteMode())
		{
			this.UpdateRemoteProgress();
		}
		else
		{
			this.UpdateLocalProgress();
		}
		this.inTick = false;
	}
	
	/// <summary>
	/// Advances the estimate by 250 ms on every fifth tick and updates the display each time it
	/// reaches a whole second. For example, four such steps give 1000 ms, which is 1 s. Once the
	/// seconds pass the duration, playbackFinished is set and the next tick takes the else branch.
	/// </summary>
	private void UpdateRemoteProgress()
	{
		if (!this.playbackFinished && this.remotePlaying)
		{
			System.Diagnostics.Stopwatch stopwatch = System.Diagnostics.Stopwatch.StartNew();
			this.tickCounter++;
			if (this.tickCounter == 5 && !this.playbackFinished)
			{
				this.tickCounter = 0;
				this.remotePosition += 250;
				if (this.remotePosition % 1000 == 0)
				{
					if (PlaybackBar.GetCurrentSong() != null && PlaybackBar.GetCurrentSong().duration > 0)
					{
						int seconds = this.remotePosition / 1000;
						this.SetPlaybackSeconds(seconds);
						if (seconds <= PlaybackBar.GetCurrentSong().duration)
						{
							this.progressBar.EditValue = seconds;
							this.elapsedLabel.Text = Un4seen.Bass.Utils.FixTimespan(seconds, StringTable.Get(-1274270000));
							this.remainingLabel.Text = Un4seen.Bass.Utils.FixTimespan(PlaybackBar.GetCurrentSong().duration - seconds, StringTable.Get(-1274270000));
							this.TryShareSong(seconds);
						}
						else
						{
							this.playbackFinished = true;
						}
					}
					else
					{
						this.remainingLabel.Text = StringTable.Get(-1274270011);
					}
				}
			}
			stopwatch.Stop();
			this.elapsedMilliseconds += stopwatch.ElapsedMilliseconds;
			// Adds only whole 250 ms blocks of the measured time and then clears the rest. For
			// example, 600 ms gives Truncate(2.4) = 2, which adds 500 ms and drops 100 ms. This
			// keeps the position a multiple of 250, which the % 1000 check depends on.
			if (this.elapsedMilliseconds >= 250L)
			{
				try
				{
					this.remotePosition = this.remotePosition + (int)System.Math.Truncate(this.elapsedMilliseconds / 250f) * 250;
				}
				catch
				{
				}
				finally
				{
					this.elapsedMilliseconds = 0L;
				}
			}
		}
		else
		{
			// Reached at the end of the song or when remote play is not active. The counters are
			// cleared so the next song starts from zero, and handlers are asked for the next
			// track.
			this.StopStream();
			this.remotePosition = 0;
			this.tickCounter = 0;
			this.elapsedMilliseconds = 0L;
			this.playbackFinished = false;
			if (this.trackSkipHandler != null)
			{
				this.trackSkipHandler.Invoke(PlaybackBar.GetCurrentSong(), PlaybackBar.TrackDirection.Next);
			}
		}
	}
	
	/// <summary>
	/// Converts the channel's byte position to seconds through BASS. Remaining time is the song's
	/// duration minus those seconds. With no duration, a placeholder is shown and nothing is
	/// shared.
	/// </summary>
	private void UpdateLocalProgress()
	{
		if (!this.playbackFinished && Un4seen.Bass.Bass.BASS_ChannelIsActive(this.stream) != Un4seen.Bass.BASSActive.BASS_ACTIVE_STOPPED)
		{
			// A stream that stalls while it buffers has not ended. The position is read every
			// tick, but seconds and labels are only updated on every fifth tick.
			this.tickCounter++;
			long position = Un4seen.Bass.Bass.BASS_ChannelGetPosition(this.stream);
			if (this.tickCounter == 5 && !this.playbackFinished)
			{
				this.tickCounter = 0;
				this.SetPlaybackSeconds(Un4seen.Bass.Bass.BASS_ChannelBytes2Seconds(this.stream, position));
				this.progressBar.EditValue = this.GetPlaybackSeconds();
				this.elapsedLabel.Text = Un4seen.Bass.Utils.FixTimespan(this.GetPlaybackSeconds(), StringTable.Get(-1274270000));
				if (PlaybackBar.GetCurrentSong() != null && PlaybackBar.GetCurrentSong().duration > 0)
				{
					this.remainingLabel.Text = Un4seen.Bass.Utils.FixTimespan(PlaybackBar.GetCurrentSong().duration - this.GetPlaybackSeconds(), StringTable.Get(-1274270000));
					this.TryShareSong(this.GetPlaybackSeconds());
				}
				else
				{
					this.remainingLabel.Text = StringTable.Get(-1274270011);
				}
			}
		}
		else
		{
			// A stopped channel means the track has ended. The channel is freed, the counter is
			// reset and handlers are asked for the next track.
			this.StopStream();
			this.tickCounter = 0;
			this.playbackFinished = false;
			if (this.trackSkipHandler != null)
			{
				this.trackSkipHandler.Invoke(PlaybackBar.GetCurrentSong(), PlaybackBar.TrackDirection.Next);
			}
		}
	}
	
	/// <summary>
	/// Fires each enabled action once, when playTime passes the configured percentage of the
	/// duration. For example, with a duration of 200 and a setting of 50, the threshold is 100, so
	/// actions fire from the first update above 100 s. It returns early when no action is enabled
	/// or all three have already fired.
	/// </summary>
	private void TryShareSong(double playTime)
	{
		if (PlaybackBar.GetCurrentSong() == null)
		{
			return;
		}
		if (!Periscope.Properties.Settings.Default.autoPost && !Periscope.Properties.Settings.Default.autoScrobble && !Periscope.Properties.Settings.Default.autoTweet)
		{
			return;
		}
		if (this.scrobbled && this.tweeted && this.posted)
		{
			return;
		}
		if (playTime > PlaybackBar.GetCurrentSong().duration * Periscope.Properties.Settings.Default.socialMediaPercentage / 100)
		{
			if (!this.scrobbled && Periscope.Properties.Settings.Default.autoScrobble)
			{
				this.scrobbled = true;
				AppEvents.Scrobble(PlaybackBar.GetCurrentSong());
			}
			if (!this.tweeted && Periscope.Properties.Settings.Default.autoTweet)
			{
				this.tweeted = true;
				TwitterSharer.GetInstance().PostSongAsync(PlaybackBar.GetCurrentSong());
			}
			if (!this.posted && Periscope.Properties.Settings.Default.autoPost)
			{
				this.posted = true;
				FacebookService.GetInstance().PostSongToFacebook(PlaybackBar.GetCurrentSong(), null);
			}
		}
	}
	
	private void OnPlayButtonClick(object sender, System.EventArgs e)
	{
		this.Play();
	}
	
	/// <summary>
	/// Acts as a toggle. While paused, it resumes the engine or the remote player when there is a
	/// current song, and otherwise requests the next track. When not paused, it pauses instead.
	/// </summary>
	internal void Play()
	{
		if (this.paused)
		{
			if (PlaybackBar.GetCurrentSong() != null)
			{
				if (this.IsRemoteMode())
				{
					AuthClient.SendRemoteCommand(QueueCommand.start);
				}
				else
				{
					Un4seen.Bass.Bass.BASS_Start();
				}
				this.updateTimer.Start();
			}
			else
			{
				this.RequestTrack(PlaybackBar.TrackDirection.Next);
			}
			this.paused = false;
			return;
		}
		this.Pause();
	}
	
	private void OnNextButtonClick(object sender, System.EventArgs e)
	{
		this.RequestTrack(PlaybackBar.TrackDirection.Next);
	}
	
	private void OnPreviousButtonClick(object sender, System.EventArgs e)
	{
		this.RequestTrack(PlaybackBar.TrackDirection.Prev);
	}
	
	private void OnPauseButtonClick(object sender, System.EventArgs e)
	{
		this.Pause();
	}
	
	/// <summary>
	/// Calling Pause while paused resumes playback through Play. The timer stops first so no
	/// progress ticks run while paused.
	/// </summary>
	internal void Pause()
	{
		if (this.paused)
		{
			this.Play();
			return;
		}
		this.updateTimer.Stop();
		if (this.IsRemoteMode())
		{
			AuthClient.SendRemoteCommand(QueueCommand.stop);
		}
		else
		{
			Un4seen.Bass.Bass.BASS_Pause();
		}
		this.paused = true;
	}
	
	/// <summary>
	/// Clears the share flags and stops the previous stream before opening the new one. The remote
	/// branch updates the display only after the remote player accepts the song id. The local
	/// branch needs a stream URL even when the song is played from a cached file.
	/// </summary>
	public void PlaySong(Song song)
	{
		try
		{
			this.scrobbled = false;
			this.tweeted = false;
			this.posted = false;
			this.StopStream();
			if (this.IsRemoteMode())
			{
				if (AuthClient.RemotePlay(song.id))
				{
					this.paused = false;
					this.remotePlaying = true;
					PlaybackBar.SetCurrentSong(song);
					this.ResetDisplay();
					this.progressBar.Properties.Maximum = song.duration;
					this.titleLabel.Text = PlaybackBar.GetCurrentSong().title;
					this.titleLabel.ToolTip = PlaybackBar.GetCurrentSong().title;
					this.artistLabel.Text = string.Format(StringTable.Get(-1274277574), PlaybackBar.GetCurrentSong().artist, PlaybackBar.GetCurrentSong().album);
					this.artistLabel.ToolTip = this.artistLabel.Text;
					this.updateTimer.Start();
					AppEvents.NowPlaying(song);
				}
				else
				{
					if (!AppEvents.IsAllowed(AppEvents.PlayerEventKind.Remote))
					{
						DevExpress.XtraEditors.XtraMessageBox.Show(StringTable.Get(-1274277590));
					}
				}
				return;
			}
			string url;
			if (AuthClient.TryGetStreamUrl(song.id, this.GetStartOffset(), out url))
			{
				this.paused = false;
				PlaybackBar.SetCurrentSong(song);
				Un4seen.Bass.Bass.BASS_Start();
				Un4seen.Bass.Bass.BASS_SetConfig(Un4seen.Bass.BASSConfig.BASS_CONFIG_NET_TIMEOUT, 10000);
				// Kept in a field so the garbage collector does not reclaim the delegate while the
				// native library still calls it.
				if (this.downloadProc == null)
				{
					this.downloadProc = new Un4seen.Bass.DOWNLOADPROC(this.OnDownloadData);
				}
				bool fromCache = false;
				string path;
				if (SongCache.IsSongAvailable(song, true) && SongCache.TryGetFilePath(song, out path))
				{
					this.stream = Un4seen.Bass.Bass.BASS_StreamCreateFile(path, 0L, 0L, Un4seen.Bass.BASSFlag.BASS_DEFAULT);
					SongCache.TouchSong(song);
					fromCache = true;
				}
				// Without a usable cached file the song streams from the URL. The cache callback
				// is passed only when caching is enabled and downloads are allowed.
				if (!fromCache)
				{
					if (SongCache.IsEnabled() && AppEvents.IsAllowed(AppEvents.PlayerEventKind.Download))
					{
						this.stream = Un4seen.Bass.Bass.BASS_StreamCreateURL(url, 0, Un4seen.Bass.BASSFlag.BASS_DEFAULT, this.downloadProc, System.IntPtr.Zero);
					}
					else
					{
						this.stream = Un4seen.Bass.Bass.BASS_StreamCreateURL(url, 0, Un4seen.Bass.BASSFlag.BASS_DEFAULT, null, System.IntPtr.Zero);
					}
				}
				// Reports the result of the stream creation just made. On any error, the display
				// stays unchanged and the timer is not started.
				Un4seen.Bass.BASSError error = Un4seen.Bass.Bass.BASS_ErrorGetCode();
				if (error == Un4seen.Bass.BASSError.BASS_OK)
				{
					this.ResetDisplay();
					this.progressBar.Properties.Maximum = song.duration;
					this.titleLabel.Text = PlaybackBar.GetCurrentSong().title;
					this.titleLabel.ToolTip = PlaybackBar.GetCurrentSong().title;
					this.artistLabel.Text = string.Format(StringTable.Get(-1274277574), PlaybackBar.GetCurrentSong().artist, PlaybackBar.GetCurrentSong().album);
					this.artistLabel.ToolTip = this.artistLabel.Text;
					Un4seen.Bass.Bass.BASS_ChannelPlay(this.stream, false);
					this.updateTimer.Start();
					AppEvents.NowPlaying(song);
				}
			}
		}
		catch (System.Exception ex)
		{
			NLog.LogManager.GetLogger("PlaybackBar").Log(NLog.LogLevel.Error, ex);
		}
	}
	
	/// <summary>
	/// Called by BASS for each chunk of a URL stream. The first call opens the song's cache file,
	/// creating its folder if needed. A zero buffer marks the end of the download: the file is
	/// closed and the song is kept in the cache unless the download was incomplete or caching is
	/// disabled.
	/// </summary>
	private void OnDownloadData(System.IntPtr buffer, int length, System.IntPtr user)
	{
		if (this.cacheFile == null)
		{
			this.cachingSong = PlaybackBar.GetCurrentSong();
			this.downloadIncomplete = false;
			string path;
			if (SongCache.TryGetFilePath(this.cachingSong, out path))
			{
				if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(path)))
				{
					System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
				}
				this.cacheFile = System.IO.File.OpenWrite(path);
			}
		}
		if (buffer == System.IntPtr.Zero)
		{
			if (this.cacheFile != null)
			{
				this.cacheFile.Flush();
				this.cacheFile.Close();
				this.cacheFile = null;
			}
			if (this.downloadIncomplete || !SongCache.IsEnabled())
			{
				SongCache.RemoveSong(this.cachingSong);
				return;
			}
			SongCache.AddSong(this.cachingSong);
			return;
		}
		// Without a cache path no file was opened above, and the data is not kept.
		if (this.cacheFile == null)
		{
			return;
		}
		// The buffer only grows. For example, a 4096-byte chunk followed by a 2048-byte chunk
		// reuses the same array.
		if (this.downloadBuffer == null || this.downloadBuffer.Length < length)
		{
			this.downloadBuffer = new byte[length];
		}
		System.Runtime.InteropServices.Marshal.Copy(buffer, this.downloadBuffer, 0, length);
		this.cacheFile.Write(this.downloadBuffer, 0, length);
	}
	
	/// <summary>
	/// Shows placeholder titles and zero times. PlaySong calls it before filling in the new song.
	/// </summary>
	public void ResetDisplay()
	{
		this.titleLabel.Text = StringTable.Get(-1274277554);
		this.titleLabel.ToolTip = string.Empty;
		this.artistLabel.Text = StringTable.Get(-1274277554);
		this.artistLabel.ToolTip = string.Empty;
		this.elapsedLabel.Text = Un4seen.Bass.Utils.FixTimespan(0.0, StringTable.Get(-1274270000));
		this.remainingLabel.Text = Un4seen.Bass.Utils.FixTimespan(0.0, StringTable.Get(-1274270000));
		this.progressBar.EditValue = 0;
	}
	
	/// <summary>
	/// Stops the timer first so no tick reads a stream that is being freed. In remote mode it also
	/// stops the remote player and resets the position estimate.
	/// </summary>
	private void StopStream()
	{
		try
		{
			this.updateTimer.Stop();
			if (this.IsRemoteMode())
			{
				AuthClient.SendRemoteCommand(QueueCommand.stop);
				this.remotePlaying = false;
				this.remotePosition = 0;
			}
			// A stream that was freed while still active and still writing its cache file counts as
			// an incomplete download. OnDownloadData and Shutdown use this to drop the partial
			// cache file.
			Un4seen.Bass.BASSActive state = Un4seen.Bass.Bass.BASS_ChannelIsActive(this.stream);
			if (state != Un4seen.Bass.BASSActive.BASS_ACTIVE_STOPPED && this.cacheFile != null)
			{
				this.downloadIncomplete = true;
			}
			else
			{
				this.downloadIncomplete = false;
			}
			Un4seen.Bass.Bass.BASS_StreamFree(this.stream);
		}
		catch (System.Exception)
		{
		}
	}
	
	/// <summary>
	/// Stops current playback, then lets the handlers choose and start the next song from the
	/// current one and the direction. Nothing plays if no handler is registered.
	/// </summary>
	internal void RequestTrack(PlaybackBar.TrackDirection direction)
	{
		this.StopStream();
		if (this.trackSkipHandler != null)
		{
			this.trackSkipHandler.Invoke(PlaybackBar.GetCurrentSong(), direction);
		}
	}
	
	private void OnCollapseRequested(object sender, System.EventArgs e)
	{
		this.SetExpanded(false);
	}
	
	private void OnExpandButtonClick(object sender, System.EventArgs e)
	{
		this.ToggleExpanded();
	}
	
	/// <summary>
	/// The button's Tag holds the state as a string, and the Tag and icon are swapped together on
	/// each call.
	/// </summary>
	internal void ToggleExpanded()
	{
		if ((string)this.expandButton.Tag == StringTable.Get(-1274277562))
		{
			this.expandButton.Tag = StringTable.Get(-1274277445);
			this.expandButton.Image = IconResources.yo();
			this.SetExpanded(true);
			return;
		}
		this.expandButton.Tag = StringTable.Get(-1274277562);
		this.expandButton.Image = IconResources.yn();
		this.SetExpanded(false);
	}
	
	/// <summary>
	/// Maps the clicked button's Name to a mode. A null or unmatched name falls back to pause.
	/// </summary>
	private void OnModeButtonClick(object sender, System.EventArgs e)
	{
		DevExpress.XtraEditors.SimpleButton button = (DevExpress.XtraEditors.SimpleButton)sender;
		PlaybackModes.PlaybackMode mode = PlaybackModes.PlaybackMode.pause;
		string name = button.Name;
		if (name != null)
		{
			if (name == StringTable.Get(-1274277459))
			{
				mode = PlaybackModes.PlaybackMode.pause;
			}
			else if (name == StringTable.Get(-1274277477))
			{
				mode = PlaybackModes.PlaybackMode.stop;
			}
			else if (name == StringTable.Get(-1274277496))
			{
				mode = PlaybackModes.PlaybackMode.play;
			}
		}
		if (this.modeHandler != null)
		{
			this.modeHandler.Invoke(mode);
		}
	}
	
	/// <summary>
	/// Builds a seven-column layout holding the cover, the title and artist above the progress row,
	/// the share panel, the transport buttons and the mode buttons. The mode check buttons share
	/// GroupIndex 1, so only one stays checked, and pause is checked at start. The progress bar
	/// maximum of 1000 holds until PlaySong sets it to the song's duration.
	/// </summary>
	private void InitializeComponent()
	{
		this.components = new System.ComponentModel.Container();
		this.layoutTable = new System.Windows.Forms.TableLayoutPanel();
		this.coverPicture = new System.Windows.Forms.PictureBox();
		this.infoTable = new System.Windows.Forms.TableLayoutPanel();
		this.titlePanel = new DevExpress.XtraEditors.PanelControl();
		this.titleTable = new System.Windows.Forms.TableLayoutPanel();
		this.artistLabel = new DevExpress.XtraEditors.LabelControl();
		this.titleLabel = new DevExpress.XtraEditors.LabelControl();
		this.progressTable = new System.Windows.Forms.TableLayoutPanel();
		this.progressBar = new DevExpress.XtraEditors.ProgressBarControl();
		this.elapsedLabel = new DevExpress.XtraEditors.LabelControl();
		this.remainingLabel = new DevExpress.XtraEditors.LabelControl();
		this.controlsPanel = new DevExpress.XtraEditors.PanelControl();
		this.expandButton = new DevExpress.XtraEditors.SimpleButton();
		this.transportPanel = new DevExpress.XtraEditors.PanelControl();
		this.previousButton = new DevExpress.XtraEditors.SimpleButton();
		this.pauseButton = new DevExpress.XtraEditors.SimpleButton();
		this.nextButton = new DevExpress.XtraEditors.SimpleButton();
		this.playButton = new DevExpress.XtraEditors.SimpleButton();
		this.modeTable = new System.Windows.Forms.TableLayoutPanel();
		this.stopModeButton = new DevExpress.XtraEditors.CheckButton();
		this.playModeButton = new DevExpress.XtraEditors.CheckButton();
		this.pauseModeButton = new DevExpress.XtraEditors.CheckButton();
		this.sharePanel = new DevExpress.XtraEditors.PanelControl();
		this.shareControl = new ShareControl();
		this.toolTipController = new DevExpress.Utils.ToolTipController(this.components);
		this.layoutTable.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)this.coverPicture).BeginInit();
		this.infoTable.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)this.titlePanel).BeginInit();
		this.titlePanel.SuspendLayout();
		this.titleTable.SuspendLayout();
		this.progressTable.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)this.progressBar.Properties).BeginInit();
		((System.ComponentModel.ISupportInitialize)this.controlsPanel).BeginInit();
		this.controlsPanel.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)this.transportPanel).BeginInit();
		this.transportPanel.SuspendLayout();
		this.modeTable.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)this.sharePanel).BeginInit();
		this.sharePanel.SuspendLayout();
		base.SuspendLayout();
		this.layoutTable.ColumnCount = 7;
		this.layoutTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 84f));
		this.layoutTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 2.675585f));
		this.layoutTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 97.32442f));
		this.layoutTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 64f));
		this.layoutTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 260f));
		this.layoutTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 5f));
		this.layoutTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 174f));
		this.layoutTable.Controls.Add(this.coverPicture, 0, 0);
		this.layoutTable.Controls.Add(this.infoTable, 2, 0);
		this.layoutTable.Controls.Add(this.controlsPanel, 4, 0);
		this.layoutTable.Controls.Add(this.modeTable, 6, 0);
		this.layoutTable.Controls.Add(this.sharePanel, 3, 0);
		this.layoutTable.Dock = System.Windows.Forms.DockStyle.Fill;
		this.layoutTable.Location = new System.Drawing.Point(0, 0);
		this.layoutTable.Name = StringTable.Get(-1274277387);
		this.layoutTable.RowCount = 1;
		this.layoutTable.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100f));
		this.layoutTable.Size = new System.Drawing.Size(874, 85);
		this.layoutTable.TabIndex = 14;
		this.coverPicture.Dock = System.Windows.Forms.DockStyle.Fill;
		this.coverPicture.Location = new System.Drawing.Point(3, 3);
		this.coverPicture.Name = StringTable.Get(-1274277405);
		this.coverPicture.Size = new System.Drawing.Size(78, 79);
		this.coverPicture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
		this.coverPicture.TabIndex = 3;
		this.coverPicture.TabStop = false;
		this.infoTable.ColumnCount = 1;
		this.infoTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50f));
		this.infoTable.Controls.Add(this.titlePanel, 0, 0);
		this.infoTable.Controls.Add(this.progressTable, 0, 1);
		this.infoTable.Dock = System.Windows.Forms.DockStyle.Fill;
		this.infoTable.Location = new System.Drawing.Point(94, 3);
		this.infoTable.Name = StringTable.Get(-1274277423);
		this.infoTable.RowCount = 2;
		this.infoTable.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 69.04762f));
		this.infoTable.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 30.95238f));
		this.infoTable.Size = new System.Drawing.Size(273, 79);
		this.infoTable.TabIndex = 4;
		this.titlePanel.Appearance.BackColor = System.Drawing.Color.AliceBlue;
		this.titlePanel.Appearance.Options.UseBackColor = true;
		this.titlePanel.Controls.Add(this.titleTable);
		this.titlePanel.Dock = System.Windows.Forms.DockStyle.Fill;
		this.titlePanel.Location = new System.Drawing.Point(1, 1);
		this.titlePanel.Margin = new System.Windows.Forms.Padding(1);
		this.titlePanel.Name = StringTable.Get(-1274267869);
		this.titlePanel.Size = new System.Drawing.Size(271, 52);
		this.titlePanel.TabIndex = 9;
		this.titleTable.ColumnCount = 1;
		this.titleTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50f));
		this.titleTable.Controls.Add(this.artistLabel, 0, 1);
		this.titleTable.Controls.Add(this.titleLabel, 0, 0);
		this.titleTable.Dock = System.Windows.Forms.DockStyle.Fill;
		this.titleTable.Location = new System.Drawing.Point(2, 2);
		this.titleTable.Name = StringTable.Get(-1274277831);
		this.titleTable.RowCount = 2;
		this.titleTable.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50f));
		this.titleTable.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50f));
		this.titleTable.Size = new System.Drawing.Size(267, 48);
		this.titleTable.TabIndex = 0;
		this.artistLabel.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
		this.artistLabel.AutoEllipsis = true;
		this.artistLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
		this.artistLabel.Dock = System.Windows.Forms.DockStyle.Fill;
		this.artistLabel.Location = new System.Drawing.Point(3, 27);
		this.artistLabel.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Flat;
		this.artistLabel.LookAndFeel.UseDefaultLookAndFeel = false;
		this.artistLabel.Name = StringTable.Get(-1274277855);
		this.artistLabel.Size = new System.Drawing.Size(261, 18);
		this.artistLabel.TabIndex = 16;
		this.artistLabel.Text = StringTable.Get(-1274277876);
		this.titleLabel.Appearance.Font = new System.Drawing.Font(StringTable.Get(-1274267978), 8.25f, System.Drawing.FontStyle.Bold);
		this.titleLabel.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
		this.titleLabel.AutoEllipsis = true;
		this.titleLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
		this.titleLabel.Dock = System.Windows.Forms.DockStyle.Fill;
		this.titleLabel.Location = new System.Drawing.Point(0, 0);
		this.titleLabel.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Flat;
		this.titleLabel.LookAndFeel.UseDefaultLookAndFeel = false;
		this.titleLabel.Margin = new System.Windows.Forms.Padding(0);
		this.titleLabel.Name = StringTable.Get(-1274277769);
		this.titleLabel.Size = new System.Drawing.Size(267, 24);
		this.titleLabel.TabIndex = 15;
		this.titleLabel.Text = StringTable.Get(-1274277783);
		this.progressTable.ColumnCount = 3;
		this.progressTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 40f));
		this.progressTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100f));
		this.progressTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 40f));
		this.progressTable.Controls.Add(this.progressBar, 0, 0);
		this.progressTable.Controls.Add(this.elapsedLabel, 0, 0);
		this.progressTable.Controls.Add(this.remainingLabel, 2, 0);
		this.progressTable.Dock = System.Windows.Forms.DockStyle.Fill;
		this.progressTable.Location = new System.Drawing.Point(3, 57);
		this.progressTable.Name = StringTable.Get(-1274271931);
		this.progressTable.RowCount = 1;
		this.progressTable.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100f));
		this.progressTable.Size = new System.Drawing.Size(267, 19);
		this.progressTable.TabIndex = 0;
		this.progressBar.Dock = System.Windows.Forms.DockStyle.Top;
		this.progressBar.Location = new System.Drawing.Point(43, 3);
		this.progressBar.Name = StringTable.Get(-1274277795);
		this.progressBar.Properties.Appearance.ForeColor = System.Drawing.Color.Red;
		this.progressBar.Properties.Maximum = 1000;
		this.progressBar.Properties.ProgressViewStyle = DevExpress.XtraEditors.Controls.ProgressViewStyle.Solid;
		this.progressBar.Size = new System.Drawing.Size(181, 13);
		this.progressBar.TabIndex = 15;
		this.elapsedLabel.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
		this.elapsedLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
		this.elapsedLabel.Dock = System.Windows.Forms.DockStyle.Fill;
		this.elapsedLabel.Location = new System.Drawing.Point(1, 1);
		this.elapsedLabel.Margin = new System.Windows.Forms.Padding(1, 1, 3, 1);
		this.elapsedLabel.Name = StringTable.Get(-1274277817);
		this.elapsedLabel.Size = new System.Drawing.Size(36, 17);
		this.elapsedLabel.TabIndex = 13;
		this.elapsedLabel.Text = StringTable.Get(-1274270011);
		this.remainingLabel.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Near;
		this.remainingLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
		this.remainingLabel.Dock = System.Windows.Forms.DockStyle.Fill;
		this.remainingLabel.Location = new System.Drawing.Point(230, 1);
		this.remainingLabel.Margin = new System.Windows.Forms.Padding(3, 1, 1, 1);
		this.remainingLabel.Name = StringTable.Get(-1274277706);
		this.remainingLabel.Size = new System.Drawing.Size(36, 17);
		this.remainingLabel.TabIndex = 14;
		this.remainingLabel.Text = StringTable.Get(-1274270011);
		this.controlsPanel.Appearance.BackColor = System.Drawing.Color.Transparent;
		this.controlsPanel.Appearance.Options.UseBackColor = true;
		this.controlsPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
		this.controlsPanel.Controls.Add(this.expandButton);
		this.controlsPanel.Controls.Add(this.transportPanel);
		this.controlsPanel.Dock = System.Windows.Forms.DockStyle.Fill;
		this.controlsPanel.Location = new System.Drawing.Point(437, 3);
		this.controlsPanel.LookAndFeel.SkinName = StringTable.Get(-1274277725);
		this.controlsPanel.Name = StringTable.Get(-1274267034);
		this.controlsPanel.Size = new System.Drawing.Size(254, 79);
		this.controlsPanel.TabIndex = 5;
		this.expandButton.AllowFocus = false;
		this.expandButton.Anchor = System.Windows.Forms.AnchorStyles.Left;
		this.expandButton.Image = IconResources.yn();
		this.expandButton.ImageLocation = DevExpress.XtraEditors.ImageLocation.MiddleCenter;
		this.expandButton.Location = new System.Drawing.Point(5, 25);
		this.expandButton.MinimumSize = new System.Drawing.Size(38, 30);
		this.expandButton.Name = StringTable.Get(-1274277753);
		this.expandButton.Size = new System.Drawing.Size(38, 30);
		this.expandButton.TabIndex = 27;
		this.expandButton.Tag = StringTable.Get(-1274277562);
		this.expandButton.Click += new System.EventHandler(this.OnExpandButtonClick);
		this.transportPanel.Anchor = System.Windows.Forms.AnchorStyles.Left;
		this.transportPanel.Appearance.BackColor = System.Drawing.Color.Transparent;
		this.transportPanel.Appearance.Options.UseBackColor = true;
		this.transportPanel.Controls.Add(this.previousButton);
		this.transportPanel.Controls.Add(this.pauseButton);
		this.transportPanel.Controls.Add(this.nextButton);
		this.transportPanel.Controls.Add(this.playButton);
		this.transportPanel.Location = new System.Drawing.Point(48, 15);
		this.transportPanel.Name = StringTable.Get(-1274266661);
		this.transportPanel.Size = new System.Drawing.Size(201, 48);
		this.transportPanel.TabIndex = 26;
		this.previousButton.AllowFocus = false;
		this.previousButton.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right));
		this.previousButton.Image = IconResources.ym();
		this.previousButton.ImageLocation = DevExpress.XtraEditors.ImageLocation.MiddleCenter;
		this.previousButton.Location = new System.Drawing.Point(7, 12);
		this.previousButton.Name = StringTable.Get(-1274277642);
		this.previousButton.Size = new System.Drawing.Size(41, 24);
		this.previousButton.TabIndex = 30;
		this.previousButton.Click += new System.EventHandler(this.OnPreviousButtonClick);
		this.pauseButton.AllowFocus = false;
		this.pauseButton.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right));
		this.pauseButton.Image = IconResources.yk();
		this.pauseButton.ImageLocation = DevExpress.XtraEditors.ImageLocation.MiddleCenter;
		this.pauseButton.Location = new System.Drawing.Point(104, 8);
		this.pauseButton.Name = StringTable.Get(-1274277656);
		this.pauseButton.Size = new System.Drawing.Size(40, 32);
		this.pauseButton.TabIndex = 29;
		this.pauseButton.Click += new System.EventHandler(this.OnPauseButtonClick);
		this.nextButton.AllowFocus = false;
		this.nextButton.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right));
		this.nextButton.Image = IconResources.yj();
		this.nextButton.ImageLocation = DevExpress.XtraEditors.ImageLocation.MiddleCenter;
		this.nextButton.Location = new System.Drawing.Point(152, 12);
		this.nextButton.Name = StringTable.Get(-1274277676);
		this.nextButton.Size = new System.Drawing.Size(41, 24);
		this.nextButton.TabIndex = 28;
		this.nextButton.Click += new System.EventHandler(this.OnNextButtonClick);
		this.playButton.AllowFocus = false;
		this.playButton.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right));
		this.playButton.Image = IconResources.yl();
		this.playButton.ImageLocation = DevExpress.XtraEditors.ImageLocation.MiddleCenter;
		this.playButton.Location = new System.Drawing.Point(56, 8);
		this.playButton.Name = StringTable.Get(-1274277690);
		this.playButton.Size = new System.Drawing.Size(40, 32);
		this.playButton.TabIndex = 27;
		this.playButton.Click += new System.EventHandler(this.OnPlayButtonClick);
		this.modeTable.ColumnCount = 3;
		this.modeTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33333f));
		this.modeTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33333f));
		this.modeTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33333f));
		this.modeTable.Controls.Add(this.stopModeButton, 0, 0);
		this.modeTable.Controls.Add(this.playModeButton, 0, 0);
		this.modeTable.Controls.Add(this.pauseModeButton, 0, 0);
		this.modeTable.Dock = System.Windows.Forms.DockStyle.Fill;
		this.modeTable.Location = new System.Drawing.Point(702, 3);
		this.modeTable.Name = StringTable.Get(-1274271891);
		this.modeTable.Padding = new System.Windows.Forms.Padding(0, 9, 0, 15);
		this.modeTable.RowCount = 1;
		this.modeTable.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100f));
		this.modeTable.Size = new System.Drawing.Size(169, 79);
		this.modeTable.TabIndex = 6;
		this.stopModeButton.AllowFocus = false;
		this.stopModeButton.Dock = System.Windows.Forms.DockStyle.Fill;
		this.stopModeButton.GroupIndex = 1;
		this.stopModeButton.Image = IconResources.xh();
		this.stopModeButton.ImageLocation = DevExpress.XtraEditors.ImageLocation.MiddleCenter;
		this.stopModeButton.Location = new System.Drawing.Point(115, 12);
		this.stopModeButton.Name = StringTable.Get(-1274277477);
		this.stopModeButton.Size = new System.Drawing.Size(51, 49);
		this.stopModeButton.TabIndex = 2;
		this.stopModeButton.TabStop = false;
		this.stopModeButton.ToolTip = StringTable.Get(-1274277064);
		this.stopModeButton.Click += new System.EventHandler(this.OnModeButtonClick);
		this.playModeButton.AllowFocus = false;
		this.playModeButton.Dock = System.Windows.Forms.DockStyle.Fill;
		this.playModeButton.GroupIndex = 1;
		this.playModeButton.Image = IconResources.xn();
		this.playModeButton.ImageLocation = DevExpress.XtraEditors.ImageLocation.MiddleCenter;
		this.playModeButton.Location = new System.Drawing.Point(59, 12);
		this.playModeButton.Name = StringTable.Get(-1274277496);
		this.playModeButton.Size = new System.Drawing.Size(50, 49);
		this.playModeButton.TabIndex = 1;
		this.playModeButton.TabStop = false;
		this.playModeButton.ToolTip = StringTable.Get(-1274277081);
		this.playModeButton.Click += new System.EventHandler(this.OnModeButtonClick);
		this.pauseModeButton.AllowFocus = false;
		this.pauseModeButton.Checked = true;
		this.pauseModeButton.Dock = System.Windows.Forms.DockStyle.Fill;
		this.pauseModeButton.GroupIndex = 1;
		this.pauseModeButton.Image = IconResources.xl();
		this.pauseModeButton.ImageLocation = DevExpress.XtraEditors.ImageLocation.MiddleCenter;
		this.pauseModeButton.Location = new System.Drawing.Point(3, 12);
		this.pauseModeButton.Name = StringTable.Get(-1274277459);
		this.pauseModeButton.Size = new System.Drawing.Size(50, 49);
		this.pauseModeButton.TabIndex = 0;
		this.pauseModeButton.ToolTip = StringTable.Get(-1274277107);
		this.sharePanel.Appearance.BackColor = System.Drawing.Color.Transparent;
		this.sharePanel.Appearance.Options.UseBackColor = true;
		this.sharePanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
		this.sharePanel.Controls.Add(this.shareControl);
		this.sharePanel.Dock = System.Windows.Forms.DockStyle.Fill;
		this.sharePanel.Location = new System.Drawing.Point(373, 3);
		this.sharePanel.Name = StringTable.Get(-1274276995);
		this.sharePanel.Size = new System.Drawing.Size(58, 79);
		this.sharePanel.TabIndex = 7;
		this.shareControl.Location = new System.Drawing.Point(3, 3);
		this.shareControl.Name = StringTable.Get(-1274277015);
		this.shareControl.Size = new System.Drawing.Size(32, 27);
		this.shareControl.TabIndex = 0;
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		base.Controls.Add(this.layoutTable);
		base.Name = StringTable.Get(-1274277035);
		base.Size = new System.Drawing.Size(874, 85);
		this.layoutTable.ResumeLayout(false);
		((System.ComponentModel.ISupportInitialize)this.coverPicture).EndInit();
		this.infoTable.ResumeLayout(false);
		((System.ComponentModel.ISupportInitialize)this.titlePanel).EndInit();
		this.titlePanel.ResumeLayout(false);
		this.titleTable.ResumeLayout(false);
		this.progressTable.ResumeLayout(false);
		((System.ComponentModel.ISupportInitialize)this.progressBar.Properties).EndInit();
		((System.ComponentModel.ISupportInitialize)this.controlsPanel).EndInit();
		this.controlsPanel.ResumeLayout(false);
		((System.ComponentModel.ISupportInitialize)this.transportPanel).EndInit();
		this.transportPanel.ResumeLayout(false);
		this.modeTable.ResumeLayout(false);
		((System.ComponentModel.ISupportInitialize)this.sharePanel).EndInit();
		this.sharePanel.ResumeLayout(false);
		base.ResumeLayout(false);
	}
}
