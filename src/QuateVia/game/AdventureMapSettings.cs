/*
 * Holds the adventure map settings with their starting values. Any code can read each property,
 * but every setter is internal, so only code in the same assembly can change them. None of the
 * values is checked, clamped or combined with another here.
 */
namespace QuateVia.game
{
    public class AdventureMapSettings
    {
        private bool _enableQuests = true;
        /// <summary>
        /// Starts at 2. The setter stores any int unchanged, including zero or negative values.
        /// </summary>
        private int _questSpawnInterval = 2;
        private bool _hyphenate = true;
        /// <summary>
        /// Starts at 0.25f and is returned exactly as stored.
        /// </summary>
        private float _collectibleGemsMultiplier = 0.25f;

        /// <summary>
        /// True by default.
        /// </summary>
        public bool EnableQuests
        {
            get { return _enableQuests; }
            internal set { _enableQuests = value; }
        }

        /// <summary>
        /// Has no initializer, so it reads 0 until code in the assembly assigns it.
        /// </summary>
        public int RequireLevelsPlayedBeforeQuests { get; internal set; }

        /// <summary>
        /// If you modify the configuration to 3, then a quest will happen every 3 levels played.
        /// </summary>
        public int QuestSpawnInterval
        {
            get { return _questSpawnInterval; }
            internal set { _questSpawnInterval = value; }
        }

        public bool HyphenateConversationTexts
        {
            get { return _hyphenate; }
            internal set { _hyphenate = value; }
        }

        public float CollectibleGemsMultiplier
        {
            get { return _collectibleGemsMultiplier; }
            internal set { _collectibleGemsMultiplier = value; }
        }
    }
}
