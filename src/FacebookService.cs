/*
 * Posts a now-playing message for a song to the signed-in user's Facebook feed and tells
 * subscribers when a post succeeds. GetInstance hands out one shared instance. PostSongToFacebook
 * does nothing until ShowLoginDialog has stored an access token in the application settings.
 */
using System;
using System.Text;
using System.Threading;
using NLog;
using Facebook;
using System.Dynamic;

internal sealed class FacebookService {
    public delegate void SongEventHandler( Song song );

    FacebookService.SongEventHandler songHandler;

    /// <summary>
    /// Lock-free add: Combine builds a new delegate, and CompareExchange installs it only if the
    /// field still holds the list that was read. If another thread changed the field meanwhile, the
    /// loop retries against the newer list, so no subscription is lost.
    /// </summary>
    public void AddSongHandler( FacebookService.SongEventHandler handler ) {
        FacebookService.SongEventHandler current = songHandler;
        FacebookService.SongEventHandler previous;
        do {
            previous = current;
            FacebookService.SongEventHandler combined = (FacebookService.SongEventHandler)System.Delegate.Combine( previous, handler );
            current = System.Threading.Interlocked.CompareExchange( ref songHandler, combined, previous );
        }
        while ( (object)current != (object)previous );
    }

    /// <summary>
    /// Works like AddSongHandler. Removing a handler that was never added leaves the list
    /// unchanged, and removing the last one sets the field to null.
    /// </summary>
    public void RemoveSongHandler( FacebookService.SongEventHandler handler ) {
        FacebookService.SongEventHandler current = songHandler;
        FacebookService.SongEventHandler previous;
        do {
            previous = current;
            FacebookService.SongEventHandler remaining = (FacebookService.SongEventHandler)System.Delegate.Remove( previous, handler );
            current = System.Threading.Interlocked.CompareExchange( ref songHandler, remaining, previous );
        }
        while ( (object)current != (object)previous );
    }

    FacebookService() {}
    static volatile FacebookService instance;
    static object syncRoot = new object();
    Logger logger = LogManager.GetLogger( "PeriScope" );
    /// <summary>
    /// The field is volatile and the null test is repeated inside the lock, so two threads that
    /// both pass the first test cannot create two instances.
    /// </summary>
    internal static FacebookService GetInstance() {
        if ( instance == null ) {
            lock ( syncRoot ) {
                if ( instance == null ) {
                    instance = new FacebookService();
                }
            }
        }
        return instance;
    }

    internal void ShowLoginDialog() {
        string appId = "YOUR_FACEBOOK_APP_ID";
        try {
            string redirectUrl = "https://www.facebook.com/connect/login_success.html";
            // ShowDialog blocks until the dialog closes, so the result is read only after the user
            // finishes. Any exception is logged, not rethrown.
            using ( fb_csharp_sdk_winforms.FacebookLoginDialog dialog = new fb_csharp_sdk_winforms.FacebookLoginDialog( appId, redirectUrl ) ) {
                dialog.ShowDialog();
                HandleLoginResult( dialog.FacebookOAuthResult );
            }
        } catch ( Exception ex ) {
            logger.Log( LogLevel.Error, ex );
        } finally {
            appId = string.Empty;
            appId = null;
        }
    }

    /// <summary>
    /// A null result leaves the stored token untouched. A failure is logged and keeps the old
    /// token.
    /// </summary>
    void HandleLoginResult( FacebookOAuthResult result ) {
        if ( result == null ) {
            return;
        }
        if ( result.IsSuccess ) {
            Periscope.Properties.Settings.Default.fbtoken = result.AccessToken;
            return;
        }
        logger.Log( LogLevel.Error, result.ErrorDescription );
    }

    internal void PostSongToFacebook( Song song, string message ) {
        if ( song == null || string.IsNullOrEmpty( Periscope.Properties.Settings.Default.fbtoken ) ) {
            return;
        }
        FacebookClient client = new FacebookClient( Periscope.Properties.Settings.Default.fbtoken );
        // The post completes asynchronously, and errors are only logged, never returned to the
        // caller. A post that succeeds is reported to the song handlers.
        client.PostCompleted += delegate( object sender, FacebookApiEventArgs ev ) {
            if ( ev.Error != null ) {
                logger.Log( LogLevel.Error, ev.Error );
            } else if ( songHandler != null ) {
                songHandler( song );
            }
        };
        // With artist " Foo ", title "Bar " and message "hi", the text is "Now Playing: Foo -
        // Bar", a line break, then "hi".
        StringBuilder text = new StringBuilder( "Now Playing: " );
        text.Append( song.artist.Trim() );
        text.Append( " - " );
        text.Append( song.title.Trim() );
        text.AppendLine();
        text.Append( message );
        dynamic parameters = new System.Dynamic.ExpandoObject();
        parameters.message = text.ToString();
        client.PostAsync( "me/feed", parameters );
    }
}
