/*
 * A lazily created singleton that links a Twitter account through OAuth and posts now-playing
 * tweets. Authorization takes two calls in order. BeginAuthorization fetches a request token on a
 * background thread and opens the authorization address through the shell. CompleteAuthorization
 * then exchanges that token and the user's verifier for access tokens, stored encrypted in the
 * val1 and val2 settings. PostSongAsync posts on a new background thread only when both settings
 * are non-empty, and raises the tweet-posted delegate when the update succeeds.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Facebook;
using NLog;
using Periscope;
using Twitterizer;

#region Public Classes

public sealed partial class TwitterSharer
{
    #region Private Fields

    private TweetPostedHandler tweetPosted;
    /// <summary>
    /// Volatile so that the unlocked first check in GetInstance sees a fully published instance.
    /// </summary>
    private static volatile TwitterSharer instance;
    private static object instanceLock = new object();
    /// <summary>
    /// Written by RequestAuthorization on its background thread and read by CompleteAuthorization;
    /// it is null until a request has succeeded.
    /// </summary>
    private string requestToken;
    private string consumerKey;
    private string consumerSecret;
    /// <summary>
    /// The same key and iv decrypt the consumer credentials and encrypt or decrypt the stored
    /// access tokens, so changing either makes existing val1 and val2 values unreadable.
    /// </summary>
    private System.Byte[] key ={ 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                                     0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                                     0x00, 0x00 };
    private System.Byte[] iv ={ 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                                     0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                                     0x00, 0x00 };
    private Logger logger = NLog.LogManager.GetLogger("ErrorLogger");
    /// <summary>
    /// Serializes status updates when several PostSong threads run at once.
    /// </summary>
    private object postLock = new object();

    #endregion Private Fields

    #region Public Events

    public delegate void TweetPostedHandler(Song song);

    #endregion Public Events

    #region Private Constructors

    /// <summary>
    /// The consumer credentials are decrypted once, here. This is outside any try, so a decryption
    /// failure propagates out of GetInstance.
    /// </summary>
    private TwitterSharer()
    {
        consumerKey = TokenProtector.Decrypt("ENCRYPTED_CONSUMER_KEY_PLACEHOLDER", key, iv);
        consumerSecret = TokenProtector.Decrypt("ENCRYPTED_CONSUMER_SECRET_PLACEHOLDER", key, iv);
    }

    #endregion Private Constructors

    #region Public Properties

    /// <summary>
    /// Double-checked locking: the lock is taken only while no instance exists, and the second
    /// check stops two threads from both constructing one.
    /// </summary>
    public static TwitterSharer GetInstance()
    {
        if (instance == null)
        {
            lock (instanceLock)
            {
                if (instance == null) instance = new TwitterSharer();
            }
        }
        return instance;
    }

    #endregion Public Properties

    #region Public Methods

    public void AddTweetPostedHandler(TweetPostedHandler handler)
    {
        TweetPostedHandler current = tweetPosted;
        TweetPostedHandler previous;
        do
        {
            previous = current;
            TweetPostedHandler combined = (TweetPostedHandler)Delegate.Combine(previous, handler);
            current = Interlocked.CompareExchange(ref tweetPosted, combined, previous);
        }
        while (current != previous);
    }

    public void RemoveTweetPostedHandler(TweetPostedHandler handler)
    {
        TweetPostedHandler current = tweetPosted;
        TweetPostedHandler previous;
        do
        {
            previous = current;
            TweetPostedHandler remaining = (TweetPostedHandler)Delegate.Remove(previous, handler);
            current = Interlocked.CompareExchange(ref tweetPosted, remaining, previous);
        }
        while (current != previous);
    }

    /// <summary>
    /// Returns at once, before requestToken is set, so CompleteAuthorization must wait until the
    /// user has the verifier from the browser.
    /// </summary>
    public void BeginAuthorization()
    {
        try
        {
            Thread thread = new Thread(new ThreadStart(RequestAuthorization));
            thread.IsBackground = true;
            thread.Start();
        }
        catch (Exception ex)
        {
            logger.Log(LogLevel.Error, ex);
        }
    }

    /// <summary>
    /// The encrypted tokens are set on the settings object but not saved here. Any failure,
    /// including a null requestToken, gives false.
    /// </summary>
    public bool CompleteAuthorization(string verifier)
    {
        bool result = true;
        try
        {
            OAuthTokenResponse response = OAuthUtility.GetAccessToken(consumerKey, consumerSecret, requestToken, verifier);
            Periscope.Properties.Settings.Default.val1 = TokenProtector.Encrypt(response.Token, key, iv);
            Periscope.Properties.Settings.Default.val2 = TokenProtector.Encrypt(response.TokenSecret, key, iv);
        }
        catch (Exception ex)
        {
            result = false;
            logger.Log(LogLevel.Error, ex);
        }
        return result;
    }
    #region thirdparty integration methods
    /// <summary>
    /// Only checks that both token settings are present; whether they are valid shows up later as a
    /// failed response in PostSong.
    /// </summary>
    public void PostSongAsync(Song song)
    {
        if ((song == null) ||
            (string.IsNullOrEmpty(Periscope.Properties.Settings.Default.val1)) ||
            (string.IsNullOrEmpty(Periscope.Properties.Settings.Default.val2)))
        {
            return;
        }
        Thread thread = new Thread(new ParameterizedThreadStart(PostSong));
        thread.IsBackground = true;
        thread.Start(song);
    }

    /// <summary>
    /// The callback address is where the service returns the user after approval; the token is kept
    /// for the later exchange.
    /// </summary>
    private void RequestAuthorization()
    {
        try
        {
            requestToken = OAuthUtility.GetRequestToken(consumerKey, consumerSecret, "http://www.musicshare.example/Home/TwitterOAuth").Token;
            Process.Start(OAuthUtility.BuildAuthorizationUri(requestToken).AbsoluteUri);
        }
        catch (Exception ex)
        {
            logger.Log(LogLevel.Error, ex);
        }
    }

    /// <summary>
    /// The tweet is "#NowPlaying " plus artist, " - " and title. Anything over 97 characters is cut
    /// to 97 and given "...", and the 21-character closing hashtag is then added, giving at most
    /// 121 characters. A null artist or title throws and is only logged.
    /// </summary>
    private void PostSong(object state)
    {
        try
        {
            Song song = (Song)state;
            OAuthTokens tokens = new OAuthTokens();
            tokens.AccessToken = TokenProtector.Decrypt(Periscope.Properties.Settings.Default.val1, key, iv);
            tokens.AccessTokenSecret = TokenProtector.Decrypt(Periscope.Properties.Settings.Default.val2, key, iv);
            tokens.ConsumerKey = consumerKey;
            tokens.ConsumerSecret = consumerSecret;
            System.Text.StringBuilder text = new System.Text.StringBuilder("#NowPlaying ");
            text.Append(song.artist.Trim());
            text.Append(" - ");
            text.Append(song.title.Trim());
            if (text.Length > 97)
            {
                text.Length = 97;
                text.Append("...");
            }
            text.Append(" #TheWorldIsListening");
            TwitterResponse<TwitterStatus> response;
            lock (postLock)
            {
                response = TwitterStatus.Update(tokens, text.ToString());
            }
            // Copying the delegate to a local means a concurrent removal cannot null it between
            // the check and the call.
            TweetPostedHandler posted = tweetPosted;
            if ((response.Result == RequestResult.Success) &&
                (posted != null))
            {
                posted(song);
            }
        }
        catch (Exception ex)
        {
            logger.Log(LogLevel.Error, ex);
        }
    }

    #endregion thirdparty integration methods
    #endregion Public Methods
}

#endregion Public Classes
