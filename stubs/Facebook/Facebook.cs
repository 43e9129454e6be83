// Stand-in for the Facebook C# SDK (Facebook) and its WinForms login dialog (fb_csharp_sdk_winforms):
// a plain sign-in and posting service with the members Periscope calls. The login dialog asks the
// user to allow the application and gives back an OAuth result with a new access token; a post
// "succeeds" by being appended to posts.txt in the program's data folder
// (ApplicationData/Periscope/posts.txt), where the user can read it. Nothing goes over the network.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Forms;

namespace Facebook
{
    public sealed class FacebookOAuthResult
    {
        internal FacebookOAuthResult(string accessToken, string errorDescription)
        {
            AccessToken = accessToken;
            ErrorDescription = errorDescription;
        }

        public bool IsSuccess { get { return AccessToken != null; } }

        public string AccessToken { get; private set; }

        public string ErrorDescription { get; private set; }
    }

    public sealed class FacebookApiEventArgs : AsyncCompletedEventArgs
    {
        public FacebookApiEventArgs(Exception error, object userState) : base(error, false, userState)
        {
        }
    }

    public class FacebookClient
    {
        public FacebookClient(string accessToken)
        {
            AccessToken = accessToken;
        }

        public string AccessToken { get; private set; }

        public event EventHandler<FacebookApiEventArgs> PostCompleted;

        public static string PostsFile
        {
            get { return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Periscope"), "posts.txt"); }
        }

        /// <summary>Posts the parameters (a dictionary of named values) to the path on a worker thread, then raises PostCompleted.</summary>
        public void PostAsync(string path, object parameters)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                Exception error = null;
                try
                {
                    if (string.IsNullOrEmpty(AccessToken))
                        throw new InvalidOperationException("An active access token must be used.");
                    IDictionary<string, object> values = (IDictionary<string, object>)parameters;
                    string text = string.Format("[{0:yyyy-MM-dd HH:mm:ss}] Facebook {1}{2}", DateTime.Now, path, Environment.NewLine);
                    foreach (var pair in values) text += pair.Key + ": " + pair.Value + Environment.NewLine;
                    Directory.CreateDirectory(Path.GetDirectoryName(PostsFile));
                    for (int attempt = 0; ; attempt++)
                    {
                        // The Twitter stand-in may be appending to the same file at this moment.
                        try { File.AppendAllText(PostsFile, text + Environment.NewLine); break; }
                        catch (IOException) when (attempt < 40) { Thread.Sleep(25); }
                    }
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                EventHandler<FacebookApiEventArgs> handler = PostCompleted;
                if (handler != null) handler(this, new FacebookApiEventArgs(error, null));
            });
        }
    }
}

namespace fb_csharp_sdk_winforms
{
    using Facebook;

    /// <summary>Asks the user to allow the application to post; Allow gives a successful result with a new token.</summary>
    public class FacebookLoginDialog : Form
    {
        public FacebookLoginDialog(string appId, string redirectUrl)
        {
            FacebookOAuthResult = new FacebookOAuthResult(null, "access_denied: the user did not allow the application.");
            Text = "Log in to Facebook";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;
            ClientSize = new Size(480, 110);
            Label label = new Label { Text = string.Format("Allow application {0} to post to your feed?\r\nReturn address: {1}", appId, redirectUrl), Location = new Point(12, 12), Size = new Size(456, 50) };
            Button allow = new Button { Text = "Allow", Location = new Point(312, 72), DialogResult = DialogResult.OK };
            Button cancel = new Button { Text = "Cancel", Location = new Point(393, 72), DialogResult = DialogResult.Cancel };
            allow.Click += delegate
            {
                byte[] token = new byte[32];
                using (RandomNumberGenerator random = RandomNumberGenerator.Create()) random.GetBytes(token);
                FacebookOAuthResult = new FacebookOAuthResult(BitConverter.ToString(token).Replace("-", ""), null);
            };
            Controls.AddRange(new Control[] { label, allow, cancel });
            AcceptButton = allow;
            CancelButton = cancel;
        }

        public FacebookOAuthResult FacebookOAuthResult { get; private set; }
    }
}
