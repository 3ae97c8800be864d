namespace QuateVia.files
{
    /// <summary>
    /// The settings of this device; the volumes a new installation starts with are set per build.
    /// </summary>
    public static class LocalSettingsManager
    {
        /// <summary>
        /// Fields rather than constants, so each build's setup can change them.
        /// </summary>
        public static float DefaultMasterVolume = 1f;
        public static float DefaultEffectsVolume = 1f;
        public static float DefaultMusicVolume = 1f;
    }
}
