using System.Configuration;

namespace Periscope.Properties {
    /// <summary>
    /// The user's saved settings. Server is the music server's address (http://127.0.0.1:port/ for
    /// the stand-in); the update check asks the same server.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase {
        /// <summary>
        /// Synchronized wraps the instance so that all threads share one locked Default.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings) Synchronized(new Settings());

        public static Settings Default {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Each indexer key must match its property name, or ApplicationSettingsBase throws on
        /// access. Default strings are converted to the property's type. User-scoped values change
        /// in memory and are written only by Save.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool updateRequired { get { return (bool) this["updateRequired"]; } set { this["updateRequired"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool framework4 { get { return (bool) this["framework4"]; } set { this["framework4"] = value; } }

        /// <summary>
        /// The login form fills its boxes from Server, User and Password and writes them back only
        /// when the server accepts them.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string Server { get { return (string) this["Server"]; } set { this["Server"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string User { get { return (string) this["User"]; } set { this["User"] = value; } }

        /// <summary>
        /// The password is kept as typed, untrimmed, with the other user settings.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string Password { get { return (string) this["Password"]; } set { this["Password"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string Email { get { return (string) this["Email"]; } set { this["Email"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string Serial { get { return (string) this["Serial"]; } set { this["Serial"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string userSkin { get { return (string) this["userSkin"]; } set { this["userSkin"] = value; } }

        /// <summary>
        /// The default of 100 is a plain integer; the unit is not set here.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("100")]
        public int coverTransparency { get { return (int) this["coverTransparency"]; } set { this["coverTransparency"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool showPopups { get { return (bool) this["showPopups"]; } set { this["showPopups"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool autoPost { get { return (bool) this["autoPost"]; } set { this["autoPost"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool autoTweet { get { return (bool) this["autoTweet"]; } set { this["autoTweet"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool autoScrobble { get { return (bool) this["autoScrobble"]; } set { this["autoScrobble"] = value; } }

        [UserScopedSetting, DefaultSettingValue("50")]
        public int socialMediaPercentage { get { return (int) this["socialMediaPercentage"]; } set { this["socialMediaPercentage"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string fbtoken { get { return (string) this["fbtoken"]; } set { this["fbtoken"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string val1 { get { return (string) this["val1"]; } set { this["val1"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string val2 { get { return (string) this["val2"]; } set { this["val2"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool cacheEnabled { get { return (bool) this["cacheEnabled"]; } set { this["cacheEnabled"] = value; } }

        [UserScopedSetting, DefaultSettingValue("1024")]
        public long cacheCapacity { get { return (long) this["cacheCapacity"]; } set { this["cacheCapacity"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int cacheCleanup { get { return (int) this["cacheCleanup"]; } set { this["cacheCleanup"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool playPauseLock { get { return (bool) this["playPauseLock"]; } set { this["playPauseLock"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string PlayShortcut { get { return (string) this["PlayShortcut"]; } set { this["PlayShortcut"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string PauseShortcut { get { return (string) this["PauseShortcut"]; } set { this["PauseShortcut"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string MuteShortcut { get { return (string) this["MuteShortcut"]; } set { this["MuteShortcut"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string SkipShortcut { get { return (string) this["SkipShortcut"]; } set { this["SkipShortcut"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string PreviousShortcut { get { return (string) this["PreviousShortcut"]; } set { this["PreviousShortcut"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string ShuffleShortcut { get { return (string) this["ShuffleShortcut"]; } set { this["ShuffleShortcut"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string VolumeUpShortcut { get { return (string) this["VolumeUpShortcut"]; } set { this["VolumeUpShortcut"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string VolumeDownShortcut { get { return (string) this["VolumeDownShortcut"]; } set { this["VolumeDownShortcut"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool AutoUpdate { get { return (bool) this["AutoUpdate"]; } set { this["AutoUpdate"] = value; } }

        /// <summary>
        /// Changing a default changes the first-run value only; a value already saved by the user
        /// is kept.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("30")]
        public int timeout { get { return (int) this["timeout"]; } set { this["timeout"] = value; } }

        [UserScopedSetting, DefaultSettingValue("128")]
        public int BitRate { get { return (int) this["BitRate"]; } set { this["BitRate"] = value; } }

        /// <summary>
        /// Blank strings and 0 are the defaults until the user saves other values.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("0")]
        public int searchType { get { return (int) this["searchType"]; } set { this["searchType"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string searchCriteria { get { return (string) this["searchCriteria"]; } set { this["searchCriteria"] = value; } }

        /// <summary>
        /// The width of the library view's playlist navigator.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("208")]
        public int navigatorWidth { get { return (int) this["navigatorWidth"]; } set { this["navigatorWidth"] = value; } }
    }
}
