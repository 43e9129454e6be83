using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Periscope.Properties;
using Xunit;

/// <summary>
/// xUnit runs the tests of one collection one after another and hands each one the shared
/// PlaybackServer.
/// </summary>
[Collection("PlaybackServer")]
public class SharingTests : IDisposable
{
    private static readonly byte[] Zero = new byte[16];
    private readonly PlaybackServer server;
    private int tweets, posts, scrobbles;
    private readonly AppEvents.SongScrobbledHandler scrobbled;

    public SharingTests(PlaybackServer server)
    {
        this.server = server;
        Settings.Default.val1 = TokenProtector.Encrypt("access", Zero, Zero);
        Settings.Default.val2 = TokenProtector.Encrypt("secret", Zero, Zero);
        Settings.Default.fbtoken = "facebook-token";
        // Each test starts with known tokens and all automatic sharing off.
        Settings.Default.autoPost = Settings.Default.autoTweet = Settings.Default.autoScrobble = false;
        scrobbled = song => Interlocked.Increment(ref scrobbles);
        AppEvents.Subscribe(scrobbled);
    }

    public void Dispose()
    {
        FieldInfo field = typeof(AppEvents).GetField("scrobbled", BindingFlags.NonPublic | BindingFlags.Static);
        // Takes this test's handler back out of the private static event field, so later tests do
        // not count into this instance.
        field.SetValue(null, Delegate.Remove((Delegate)field.GetValue(null), scrobbled));
    }

    private static string PostsFile
    {
        get { return Path.Combine(AppPaths.GetDataFolder(), "posts.txt"); }
    }

    private static T Field<T>(object owner, string name)
    {
        return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
    }

    /// <summary>
    /// The handlers are attached only around play. The 300 ms sleep lets late events still be
    /// counted before they are detached.
    /// </summary>
    private void Count(Action play)
    {
        TwitterSharer.TweetPostedHandler tweeted = song => Interlocked.Increment(ref tweets);
        FacebookService.SongEventHandler posted = song => Interlocked.Increment(ref posts);
        TwitterSharer.GetInstance().AddTweetPostedHandler(tweeted);
        FacebookService.GetInstance().AddSongHandler(posted);
        play();
        Thread.Sleep(300);
        TwitterSharer.GetInstance().RemoveTweetPostedHandler(tweeted);
        FacebookService.GetInstance().RemoveSongHandler(posted);
    }

    [Fact]
    public void PassingTheThresholdScrobblesTweetsAndPostsOnceEach()
    {
        Settings.Default.autoPost = Settings.Default.autoTweet = Settings.Default.autoScrobble = true;
        Settings.Default.socialMediaPercentage = 50;
        PlaybackBar bar = new PlaybackBar();
        bar.InitializeEngine(false);
        bool ended = false;
        bar.AddTrackSkipHandler((song, direction) => ended = true);
        Count(() =>
        {
            bar.PlaySong(server.First);
            PlaybackServer.Pump(() => ended && tweets > 0 && posts > 0 && scrobbles > 0);
        });
        bar.Shutdown();
        // Playback goes past the 50% point and on to the end, yet each service fires only once.
        Assert.Equal(new[] { 1, 1, 1 }, new[] { tweets, posts, scrobbles });
        // The server log must hold exactly one scrobble request for the song.
        Assert.Single(Regex.Matches(server.Log(), "scrobble t s1").Cast<Match>());
    }

    [Fact]
    public void SendPostsTheNowPlayingSongWithTheTypedMessageToTheChosenServices()
    {
        PlaybackBar bar = new PlaybackBar();
        bar.InitializeEngine(false);
        bar.PlaySong(server.Second);
        ShareControl share = Field<ShareControl>(bar, "shareControl");
        SharePanel panel = Field<SharePanel>(share, "sharePanel");
        foreach (string caption in new[] { "Status", "Tweet" })
            typeof(SharePanel).GetFields(BindingFlags.NonPublic | BindingFlags.Instance).Select(field => field.GetValue(panel))
                .OfType<DevExpress.XtraEditors.CheckButton>().Single(button => button.Text == caption).Checked = true;
        Field<Control>(share, "messageEdit").Text = "typed words";
        Button send = Field<Button>(share, "sendButton");
        Assert.True(send.Enabled);
        Count(() =>
        {
            // OnClick is invoked directly because Button.PerformClick does nothing when the button
            // cannot be selected, as on this unshown bar.
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(send, new object[] { EventArgs.Empty });
            PlaybackServer.Pump(() => tweets > 0 && posts > 0);
        });
        bar.Shutdown();
        // Sending by hand does not scrobble.
        Assert.Equal(new[] { 1, 1, 0 }, new[] { tweets, posts, scrobbles });
        string text = File.ReadAllText(PostsFile);
        Assert.Contains("Now Playing: Tester - Two" + Environment.NewLine + "typed words", text);
        Assert.Contains("#NowPlaying Tester - Two #TheWorldIsListening", text);
    }

    [Fact]
    public void FacebookLoginStoresTheTokenTheUserAllowed()
    {
        Settings.Default.fbtoken = string.Empty;
        System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
        // A WinForms timer on this thread ticks inside the modal dialog's message loop and accepts
        // the dialog from there.
        timer.Tick += (sender, e) =>
        {
            Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(form => form.GetType().Name == "FacebookLoginDialog");
            if (dialog != null)
            {
                timer.Stop();
                dialog.AcceptButton.PerformClick();
            }
        };
        timer.Start();
        FacebookService.GetInstance().ShowLoginDialog();
        Assert.False(string.IsNullOrEmpty(Settings.Default.fbtoken));
    }

    [Fact]
    public void TwitterPinStoresEncryptedTokensThatDecryptBack()
    {
        string page = Path.Combine(AppPaths.GetDataFolder(), "twitter-authorize.html");
        File.Delete(page);
        Settings.Default.val1 = Settings.Default.val2 = string.Empty;
        TwitterSharer.GetInstance().BeginAuthorization();
        string pin = null;
        // Waits until the page exists and carries a number in bold. The Value is "" until it does.
        PlaybackServer.Pump(() => File.Exists(page) && (pin = Regex.Match(File.ReadAllText(page), @"<b>(\d+)</b>").Groups[1].Value) != "");
        // A wrong pin is refused before the right one is accepted.
        Assert.False(TwitterSharer.GetInstance().CompleteAuthorization(pin + "0"));
        Assert.True(TwitterSharer.GetInstance().CompleteAuthorization(pin));
        foreach (string stored in new[] { Settings.Default.val1, Settings.Default.val2 })
        {
            string token = TokenProtector.Decrypt(stored, Zero, Zero);
            // Encryption is deterministic for the same key and IV, so re-encrypting the decrypted
            // token gives back the stored text.
            Assert.Equal(stored, TokenProtector.Encrypt(token, Zero, Zero));
        }
    }

    [Fact]
    public void ALongTweetIsCutAt97CharactersBeforeTheTag()
    {
        Song song = new Song { id = "s1", artist = new string('a', 60), title = new string('t', 60) };
        Count(() =>
        {
            TwitterSharer.GetInstance().PostSongAsync(song);
            PlaybackServer.Pump(() => tweets > 0);
        });
        // "#NowPlaying " (12) + 60 + " - " (3) + 60 = 135 characters. These are cut to 97, then
        // "..." and the tag are added.
        string expected = ("#NowPlaying " + song.artist + " - " + song.title).Substring(0, 97) + "... #TheWorldIsListening";
        // The newlines on both sides make the tweet match a whole line.
        Assert.Contains(Environment.NewLine + expected + Environment.NewLine, File.ReadAllText(PostsFile));
    }
}
