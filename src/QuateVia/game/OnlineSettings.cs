using QuateVia;

namespace QuateVia.game
{
    public class OnlineSettings
    {
        public bool allowIngameRegistration = false;
        private bool _allowLocalMode = true; //Allow the player to select playing the app without an internet connection.
        private bool _syncAutomatically = true; //Sync automatically information with the server.

        public OnlineSettings() {}

        /// <summary>
        /// Will return true if the main setting of the app is forceLocalModeOnly.
        /// </summary>
        public bool AllowLocalMode
        {
            // forceLocalModeOnly overrides the stored value without changing it, so clearing it
            // again brings back the value last set.
            get { return forceLocalModeOnly ? true : _allowLocalMode; }
            internal set { _allowLocalMode = value; }
        }

        public bool forceLocalModeOnly { get; set; }

        /// <summary>
        /// Will return false if the main setting of the app is forceLocalModeOnly.
        /// </summary>
        public bool SyncAutomatically
        {
            get { return forceLocalModeOnly ? false : _syncAutomatically; }
            internal set { _syncAutomatically = value; }
        }

        public bool RequireLicenseCode { get; internal set; }

        public bool usePCAutoUpdater { get; internal set; }

        public string updateInfoURL { get; internal set; }

        public bool useServers
        {
            get
            {
                // The null check must come before ServerName is read. Servers are used only when
                // local mode is not forced and the auth server has a name.
                return !forceLocalModeOnly && LaunchConfig.Instance.AuthServerSettings != null &&
                       LaunchConfig.Instance.AuthServerSettings.ServerName != null;
            }
        }
    }
}
