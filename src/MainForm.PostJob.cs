using System;
using System.IO;
using System.Net;
using System.Reflection;
using DevExpress.XtraEditors;
using NLog;

namespace Periscope {
    public sealed partial class MainForm {
        private sealed partial class PostJob {
            private readonly Logger logger = LogManager.GetLogger(@"PostJob");

            /// <summary>
            /// The update check. A newer version is always reported; the manual check
            /// (showOnComplete) also reports that there is no update, or why the check failed.
            /// </summary>
            public void Run() {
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
            /// Asks the music server, as AuthClient calls it: GET {server}/version, answered by the
            /// latest version as text, e.g. 1.2.0.0.
            /// </summary>
            private static Version GetLatestVersion() {
                using (WebResponse response = AuthClient.Request(AuthClient.Url("version")))
                using (var reader = new StreamReader(response.GetResponseStream())) {
                    return Version.Parse(reader.ReadToEnd().Trim());
                }
            }
        }
    }
}
