namespace QuateVia.game
{
    public class LoggingSettings 
    {
		public bool fullLogs = false;
        public bool miniLogs = true; //mini logs should always be enabled in the app.

        public LoggingSettings() {}

        /// <summary>
        /// Starts false, as does sendLogsAfterEachLevel, and only this assembly can set them.
        /// </summary>
        public bool sendLogs { get; internal set; }

        public bool sendLogsAfterEachLevel { get; internal set; }
    }
}
