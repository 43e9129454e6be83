using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Xml.Linq;
using DevExpress.XtraEditors;
using NLog;
using Periscope.Properties;

namespace Periscope {
    public sealed partial class MainForm {
        private sealed partial class PostJob {
            private readonly Logger logger = LogManager.GetLogger(@"PostJob");

            /// <summary>
            /// The update check. A newer version is always reported; the manual check
            /// (showOnComplete) also reports that there is no update, or why the check failed.
            /// </summary>
            public void ze() {
                string message = GetReport();
                if (message != null) {
                    owner.Invoke(new Action(() => XtraMessageBox.Show(message, "Check for updates")));
                }
            }

            private string GetReport() {
                try {
                    Version current = Assembly.GetExecutingAssembly().GetName().Version;
                    Version latest = GetLatestVersion();
                    if (latest > current) {
                        return string.Format("Version {0} is available. You have version {1}.", latest, current);
                    }
                    return showOnComplete ? string.Format("No update: version {0} is the latest.", current) : null;
                }
                catch (Exception ex) {
                    logger.Log(LogLevel.Error, ex);
                    return showOnComplete ? "Could not check for updates: " + ex.Message : null;
                }
            }

            /// <summary>
            /// Asks the music server (Settings.Server, http:// when it names no scheme): GET
            /// {server}/version, answered by the latest version as text (or as the text of one XML
            /// element), e.g. 1.2.0.0.
            /// </summary>
            private static Version GetLatestVersion() {
                string server = Settings.Default.Server.Trim().TrimEnd('/');
                if (!server.Contains("://")) {
                    server = "http://" + server;
                }
                WebRequest request = WebRequest.Create(server + "/version");
                request.Timeout = Settings.Default.timeout*1000;
                using (WebResponse response = request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream())) {
                    string text = reader.ReadToEnd().Trim();
                    if (text.StartsWith("<")) {
                        text = XElement.Parse(text).Value.Trim();
                    }
                    return Version.Parse(text);
                }
            }
        }
    }
}
