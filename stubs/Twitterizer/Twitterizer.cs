// Stand-in for the Twitterizer library: a plain sign-in (OAuth PIN) and posting service with the
// members Periscope calls. A request token comes with a PIN; the authorisation URI is a local page
// (ApplicationData/Periscope/twitter-authorize.html) that shows the PIN, so opening it needs no
// network; the access token is given only for the right PIN. A status update "succeeds" by being
// appended to posts.txt in the program's data folder (ApplicationData/Periscope/posts.txt).
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

namespace Twitterizer
{
    public enum RequestResult { Success, Unauthorized, BadRequest }

    public class TwitterizerException : Exception
    {
        public TwitterizerException(string message) : base(message)
        {
        }
    }

    public class OAuthTokenResponse
    {
        public string Token { get; set; }

        public string TokenSecret { get; set; }
    }

    public class OAuthTokens
    {
        public string AccessToken { get; set; }

        public string AccessTokenSecret { get; set; }

        public string ConsumerKey { get; set; }

        public string ConsumerSecret { get; set; }
    }

    public class TwitterResponse<T>
    {
        public RequestResult Result { get; set; }
    }

    public static class OAuthUtility
    {
        private static readonly Dictionary<string, string> pins = new Dictionary<string, string>();

        internal static string DataFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Periscope"); }
        }

        public static OAuthTokenResponse GetRequestToken(string consumerKey, string consumerSecret, string callbackAddress)
        {
            string token = NewToken(16);
            // The consumer key, secret and callback address are ignored here, and no token secret
            // is returned, whereas the real library sends them to Twitter and gets back a token
            // with its secret.
            lock (pins) pins[token] = (BitConverter.ToUInt32(Random(4), 0) % 10000000).ToString("0000000");
            return new OAuthTokenResponse { Token = token };
        }

        public static Uri BuildAuthorizationUri(string requestToken)
        {
            string pin;
            lock (pins)
                if (!pins.TryGetValue(requestToken ?? "", out pin)) throw new TwitterizerException("Unknown request token.");
            string page = Path.Combine(DataFolder, "twitter-authorize.html");
            Directory.CreateDirectory(DataFolder);
            File.WriteAllText(page, "<html><body><p>You allowed the application to post to your Twitter account.</p><p>Enter this PIN in the application: <b>" + pin + "</b></p></body></html>");
            return new Uri(page);
        }

        public static OAuthTokenResponse GetAccessToken(string consumerKey, string consumerSecret, string requestToken, string verifier)
        {
            lock (pins)
            {
                string pin;
                if (requestToken == null || !pins.TryGetValue(requestToken, out pin) || pin != (verifier ?? "").Trim())
                    throw new TwitterizerException("The PIN does not match the request token.");
                pins.Remove(requestToken);
            }
            return new OAuthTokenResponse { Token = NewToken(20), TokenSecret = NewToken(20) };
        }

        internal static string NewToken(int bytes)
        {
            return BitConverter.ToString(Random(bytes)).Replace("-", "").ToLowerInvariant();
        }

        private static byte[] Random(int count)
        {
            byte[] data = new byte[count];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create()) random.GetBytes(data);
            return data;
        }
    }

    public class TwitterStatus
    {
        public DateTime CreatedDate { get; set; }

        public static TwitterResponse<TwitterStatus> Update(OAuthTokens tokens, string text)
        {
            if (tokens == null || string.IsNullOrEmpty(tokens.AccessToken) || string.IsNullOrEmpty(tokens.AccessTokenSecret))
                return new TwitterResponse<TwitterStatus> { Result = RequestResult.Unauthorized };
            if (string.IsNullOrEmpty(text))
                return new TwitterResponse<TwitterStatus> { Result = RequestResult.BadRequest };
            TwitterStatus status = new TwitterStatus { CreatedDate = DateTime.Now };
            Directory.CreateDirectory(OAuthUtility.DataFolder);
            for (int attempt = 0; ; attempt++)
            {
                // The Facebook stand-in may be appending to the same file at this moment.
                try { File.AppendAllText(Path.Combine(OAuthUtility.DataFolder, "posts.txt"), string.Format("[{0:yyyy-MM-dd HH:mm:ss}] Twitter status{1}{2}{1}{1}", status.CreatedDate, Environment.NewLine, text)); break; }
                catch (IOException) when (attempt < 40) { System.Threading.Thread.Sleep(25); }
            }
            return new TwitterResponse<TwitterStatus> { Result = RequestResult.Success };
        }
    }
}
