using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using Periscope;
using Periscope.Properties;
using Xunit;
using VKeys = ServiceHost.VKeys;

/// <summary>
/// The music client's start (M1), Options (M10), Help jobs (M12), exit (M13) and the hot-key registry.
/// </summary>
public sealed class StartTests
{
    private const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

    /// <summary>
    /// The saved settings outlive a run and may name a test server that is gone: each window here
    /// starts with no server, so its background login raises no error box, and as a later start
    /// does, so the first start's settings upgrade does not reload that server over it.
    /// </summary>
    public StartTests()
    {
        Settings.Default.updateRequired = false;
        Settings.Default.Server = string.Empty;
    }

    /// <summary>
    /// GetMethod throws AmbiguousMatchException if the name has overloads.
    /// </summary>
    internal static object Call(object target, string name, params object[] args)
    {
        return target.GetType().GetMethod(name, Any).Invoke(target, args);
    }

    internal static object Get(object target, string name)
    {
        FieldInfo field = target.GetType().GetField(name, Any);
        // Falls back to a property when no field has the name.
        return field != null ? field.GetValue(target) : target.GetType().GetProperty(name, Any).GetValue(target);
    }

    /// <summary>
    /// Answers the next modal message box with the caption on this thread with the given button,
    /// after handing it to seen; the timer is returned so a test can stop waiting for a box.
    /// </summary>
    private static Timer Answer(DialogResult result, string caption = "Periscope", Action<Form> seen = null)
    {
        // A WinForms timer, so it ticks only while this thread pumps messages, for example inside
        // a modal box's loop.
        var timer = new Timer { Interval = 100 };
        timer.Tick += (sender, e) =>
        {
            foreach (Form form in Application.OpenForms)
            {
                if (form.Modal && form.Text == caption)
                {
                    // Disposed before answering, so one call answers one box at most.
                    timer.Dispose();
                    if (seen != null)
                        seen(form);
                    // Setting DialogResult on a modal form closes it.
                    form.DialogResult = result;
                    return;
                }
            }
        };
        timer.Start();
        return timer;
    }

    /// <summary>
    /// Undoes what a test's main window left behind in the program's shared services (the one
    /// window of a real run keeps them until the program ends): its handlers, and the shut-down
    /// flag of its exit.
    /// </summary>
    internal static void Unhook(object form)
    {
        foreach (object owner in new object[] {typeof(AppEvents), typeof(AuthClient), typeof(EventHandlers), TwitterSharer.GetInstance(), FacebookService.GetInstance()})
        {
            object target = owner is Type ? null : owner;
            foreach (FieldInfo field in (owner as Type ?? owner.GetType()).GetFields(Any))
            {
                // Static fields are read with a null target and instance fields from the instance.
                // Fields that are not delegates give null and are skipped.
                var handlers = field.IsStatic == (target == null) ? field.GetValue(target) as Delegate : null;
                if (handlers != null)
                {
                    foreach (Delegate handler in handlers.GetInvocationList())
                    {
                        if (handler.Target == form)
                        {
                            handlers = Delegate.Remove(handlers, handler);
                        }
                    }
                    // Written back even when nothing was removed.
                    field.SetValue(target, handlers);
                }
            }
        }
        // Reset so the next window's exit does not find the flag already set.
        typeof(AppEvents).GetField("shutDown", Any).SetValue(null, false);
    }

    [Fact]
    public void StartBuildsTheMainWindowUnlicensedAndTitlesIt()
    {
        using (var form = new MainForm())
        {
            try
            {
                // The load handler is called directly, without showing the form.
                Call(form, "MainFormLoad", form, EventArgs.Empty);
                Assert.Equal("Periscope v1.0 - Facebook OFF", form.Text);
                Assert.False((bool) Get(form, "isLicensed"));
                Assert.False((bool) Get(Get(form, "deactivateItem"), "Enabled"));
                Assert.False(SongCache.IsEnabled());
            }
            finally
            {
                Unhook(form);
            }
        }
    }

    [Fact]
    public void RegistrationRefusesTheSerialAndShowsTheError()
    {
        using (var form = new RegistrationForm())
        {
            form.Show();
            ((Control) Get(form, "serialEdit")).Text = "1234567890";
            Call(form, "OnOkClick", form, EventArgs.Empty);
            Assert.True(((Control) Get(form, "errorLabel")).Visible);
            Assert.True(form.Visible);
            // A refused serial leaves the form open with DialogResult Cancel.
            Assert.Equal(DialogResult.Cancel, form.DialogResult);
        }
    }

    [Theory]
    [InlineData("9.1.0.0", false, "Version 9.1.0.0 is available. You have version 1.0.0.0.")]
    [InlineData("1.0.0.0", true, "No update: version 1.0.0.0 is the latest.")]
    [InlineData("1.0.0.0", false, null)]
    public void UpdateCheckAsksTheServerAndReports(string latest, bool manual, string report)
    {
        // Binding to port 0 gets a free port from the system. It is released here so HttpListener
        // can take it.
        var socket = new TcpListener(IPAddress.Loopback, 0);
        socket.Start();
        int port = ((IPEndPoint) socket.LocalEndpoint).Port;
        socket.Stop();
        var listener = new HttpListener();
        listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
        listener.Start();
        string path = null;
        // Serves a single request, replying with the given version as the body.
        Task serve = Task.Run(() =>
        {
            HttpListenerContext context = listener.GetContext();
            path = context.Request.Url.AbsolutePath;
            byte[] body = System.Text.Encoding.UTF8.GetBytes(latest);
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        });
        string shown = null;
        // Reads the box text from its private field before answering it.
        Timer timer = Answer(DialogResult.OK, "Check for updates", box => shown = (string) Get(box, "msgbox_text"));
        using (var owner = new MainForm())
        {
            try
            {
                // Reading Handle creates the window handle without showing the form.
                Assert.NotEqual(IntPtr.Zero, owner.Handle);
                Settings.Default.Server = string.Format("127.0.0.1:{0}", port);
                object job = Activator.CreateInstance(typeof(MainForm).GetNestedType("PostJob", Any));
                job.GetType().GetField("showOnComplete").SetValue(job, manual);
                job.GetType().GetField("owner").SetValue(job, owner);
                // The check runs on a worker thread while this thread pumps, so the timer can
                // answer the box.
                Task check = Task.Run(() => Call(job, "Run"));
                PlaybackServer.Pump(() => check.IsCompleted);
                serve.Wait();
                // An automatic check that finds no update shows no box at all, so shown stays
                // null.
                Assert.Equal(report, shown);
                Assert.Equal("/version", path);
            }
            finally
            {
                // The timer is still running when no box appeared.
                timer.Dispose();
                Unhook(owner);
                listener.Close();
            }
        }
    }

    [Fact]
    public void ExitAsksNoKeepsTheWindowYesSavesTheSettings()
    {
        using (var form = new MainForm())
        {
            try
            {
                Call(form, "MainFormLoad", form, EventArgs.Empty);
                KeyCaptureBox.SetPlayMode(PlayMode.Locked);
                Settings.Default.playPauseLock = false;
                var closing = new FormClosingEventArgs(CloseReason.UserClosing, false);
                Answer(DialogResult.No);
                Call(form, "MainFormClosing", form, closing);
                Assert.True(closing.Cancel);
                Assert.False(Settings.Default.playPauseLock);

                closing = new FormClosingEventArgs(CloseReason.UserClosing, false);
                Answer(DialogResult.Yes);
                Call(form, "MainFormClosing", form, closing);
                Assert.False(closing.Cancel);
                // Reload rereads the saved settings, which proves the exit saved them rather than
                // only setting them in memory.
                Settings.Default.Reload();
                Assert.True(Settings.Default.playPauseLock);
            }
            finally
            {
                Unhook(form);
            }
        }
        // Restores the play mode and saved setting so other tests start unlocked.
        KeyCaptureBox.SetPlayMode(PlayMode.Unlocked);
        Settings.Default.playPauseLock = false;
        Settings.Default.Save();
    }

    [Fact]
    public void OptionsFollowTheThresholdRaiseTheTimeoutRefuseABadCacheSizeAndSaveOnClose()
    {
        int percentage = Settings.Default.socialMediaPercentage, timeout = Settings.Default.timeout;
        string label = null, picked = null;
        bool cacheValid = true, tooLargeValid = true;
        var gated = new List<bool>();
        // The whole options session runs inside the modal dialog, through the seen callback.
        Answer(DialogResult.Cancel, "Periscope - Preferences", options =>
        {
            ((DevExpress.XtraEditors.TrackBarControl) Get(options, "trackbarSocialThreshold")).EditValue = 35;
            label = ((Control) Get(options, "labelThresholdValue")).Text;
            ((TabControl) Get(options, "tabControl")).SelectedTab = (TabPage) Get(options, "updatesTabPage");
            TextBox typed = ((Control) Get(options, "spinTimeout")).Controls.OfType<TextBox>().Single();
            // Typed as a user does: the old value cleared, then a value below the minimum.
            typed.Focus();
            typed.Text = "";
            // 1 is below the minimum; once closed, the saved timeout is raised to 5.
            typed.Text = "1";
            var cacheText = (Control) Get(options, "textCacheMB");
            cacheText.Text = "abc";
            var validating = new System.ComponentModel.CancelEventArgs();
            Call(options, "textCacheMB_Validating", options, validating);
            cacheValid = !validating.Cancel;
            // One MB more than the disk has free, then all of it from the track bar.
            cacheText.Text = ((long) Get(options, "availableFreeSpace") / 1048576 + 1).ToString();
            validating = new System.ComponentModel.CancelEventArgs();
            Call(options, "textCacheMB_Validating", options, validating);
            tooLargeValid = !validating.Cancel;
            ((DevExpress.XtraEditors.TrackBarControl) Get(options, "trackbarCacheSize")).EditValue = 100;
            picked = cacheText.Text;
            foreach (string panel in new[] {"panelUI", "panelSysTray", "panelHotKeys", "panelNotifications"})
                gated.Add(((Control) Get(options, panel)).Enabled);
            var close = (Button) Get(options, "buttonClose");
            // Focus moves off the typed fields first, so their pending validation runs before the
            // click.
            close.Focus();
            close.PerformClick();
        });
        long capacity = SongCache.GetCapacityMegabytes();
        using (var form = new MainForm())
        {
            try
            {
                form.ShowOptions(OptionsForm.OptionsTab.Notifications);
                Assert.Equal("35% of a song needs 35% played to post", label);
                Assert.False(cacheValid);
                Assert.False(tooLargeValid);
                // Only the notifications panel is enabled; the other three are off.
                Assert.Equal(new[] {false, false, false, true}, gated);
                Assert.Equal(long.Parse(picked), SongCache.GetCapacityMegabytes());
                Settings.Default.Reload();
                Assert.Equal(35, Settings.Default.socialMediaPercentage);
                Assert.Equal(5, Settings.Default.timeout);
            }
            finally
            {
                Unhook(form);
                SongCache.SetCapacityMegabytes(capacity);
                Settings.Default.socialMediaPercentage = percentage;
                Settings.Default.timeout = timeout;
                Settings.Default.Save();
            }
        }
    }

    [Fact]
    public void HotKeysRaiseTheirActionOnceAndAShortcutIsOwnedByOneActionUntilCleared()
    {
        var raised = new List<MediaKey>();
        var offered = new List<string>();
        EventHandlers.HotkeyHandler recorder = (text, keys) => offered.Add(text);
        EventHandlers.AddMediaKeyHandler(new EventHandlers.MediaKeyHandler(raised.Add));
        EventHandlers.AddHotkeyHandler(recorder);
        MediaKey owner;
        try
        {
            // The keys may come in any order. The stored text puts the modifier first.
            EventHandlers.SetShortcut(MediaKey.Skip, new[] {VKeys.P, VKeys.Control});
            Assert.True(EventHandlers.IsShortcutInUse(new[] {VKeys.Control, VKeys.P}, out owner));
            Assert.Equal(MediaKey.Skip, owner);
            Assert.Equal("Control + P", Settings.Default.SkipShortcut);

            // The modifier alone offers nothing; a held key is not pressed again.
            EventHandlers.OnKeyDown(VKeys.Control);
            EventHandlers.OnKeyDown(VKeys.P);
            // A repeated key-down while the key is held raises nothing more.
            EventHandlers.OnKeyDown(VKeys.P);
            EventHandlers.OnKeyUp(VKeys.P);
            EventHandlers.OnKeyUp(VKeys.Control);
            Assert.Equal(MediaKey.Skip, Assert.Single(raised));
            Assert.Equal("Control + P", Assert.Single(offered));

            EventHandlers.ClearShortcut(MediaKey.Skip);
            Assert.False(EventHandlers.IsShortcutInUse(new[] {VKeys.Control, VKeys.P}, out owner));
            EventHandlers.OnKeyDown(VKeys.Control);
            EventHandlers.OnKeyDown(VKeys.P);
            EventHandlers.OnKeyUp(VKeys.P);
            EventHandlers.OnKeyUp(VKeys.Control);
            Assert.Single(raised);
        }
        finally
        {
            EventHandlers.RemoveHotkeyHandler(recorder);
            // Clears every media-key handler through the private static field.
            typeof(EventHandlers).GetField("mediaKeyHandlers", Any).SetValue(null, null);
            EventHandlers.ClearShortcut(MediaKey.Skip);
        }
    }
}
