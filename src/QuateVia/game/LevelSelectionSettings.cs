using QuateVia.levelchooser;

namespace QuateVia.game
{
    public enum LevelSelectorType
    {
        LIST,
        STARS,
        MAP,
        DESK,
        ADVENTURE_MAP
    }

    /// <summary>
    /// How the player comes to levels: the level selector, its practice and assessment streams, and the chooser
    /// that gives the next levels to play.
    /// </summary>
    public class LevelSelectionSettings
    {
        public LevelSelectorType levelSelector;
        public string practiceStreamName;
        public string assessmentStreamName;
        public int levelsPerSession;
        public bool allowLevelReplay;
        public LevelChooser levelChooser;
        public bool showAdventureMapAd;
        /// <summary>
        /// This and showAdventureMapAd are not constructor parameters; set them on the instance
        /// after constructing it.
        /// </summary>
        public int streamAdvanceRequirement = 1;

        public LevelSelectionSettings(LevelSelectorType levelSelector = LevelSelectorType.LIST, string practiceStreamName = null, string assessmentStreamName = null,
            int levelsPerSession = -1, bool allowLevelReplay = false, LevelChooser levelChooser = null)
        {
            this.levelSelector = levelSelector;
            this.practiceStreamName = practiceStreamName;
            this.assessmentStreamName = assessmentStreamName;
            this.levelsPerSession = levelsPerSession;
            this.allowLevelReplay = allowLevelReplay;
            // A null chooser is replaced with a DefaultLevelChooser, so this is never null right
            // after construction.
            this.levelChooser = levelChooser ?? new DefaultLevelChooser();
        }
    }
}
