using System.Configuration;

namespace Periscope.Properties {
    partial class Settings {
        /// <summary>
        /// The music server password (with Server and User).
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string Password {
            get { return (string) this["Password"]; }
            set { this["Password"] = value; }
        }

        /// <summary>
        /// The width of the library view's playlist navigator.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("208")]
        public int navigatorWidth {
            get { return (int) this["navigatorWidth"]; }
            set { this["navigatorWidth"] = value; }
        }
    }
}
