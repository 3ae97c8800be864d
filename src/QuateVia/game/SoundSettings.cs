/*
 * Exposes default master, effects and music volumes without keeping any state of its own. Every
 * get and internal set goes straight to the matching static member of LocalSettingsManager, so all
 * instances of this class share the same values.
 */
using QuateVia;
using QuateVia.files;

namespace QuateVia.game
{
    public class SoundSettings
    {
        public SoundSettings() {}

        public float DefaultMasterVolume
        {
            get { return LocalSettingsManager.DefaultMasterVolume; }
            internal set { LocalSettingsManager.DefaultMasterVolume = value; }
        }
        
        public float DefaultEffectsVolume
        {
            get { return LocalSettingsManager.DefaultEffectsVolume; }
            internal set { LocalSettingsManager.DefaultEffectsVolume = value; }
        }
        
        public float DefaultMusicVolume
        {
            get { return LocalSettingsManager.DefaultMusicVolume; }
            internal set { LocalSettingsManager.DefaultMusicVolume = value; }
        }
    }
}
