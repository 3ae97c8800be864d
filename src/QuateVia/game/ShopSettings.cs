namespace QuateVia.game
{
    public class ShopSettings
    {
        /// <summary>
        /// How the shop's stock grows: by the share of levels passed, by the passed-level count against its target,
        /// or with the shop's own progress (Dynamic).
        /// </summary>
        public enum ProgressType
        {
            PassedLevelsPercentage,
            /// <summary>
            /// Levels has the same value as PassedLevelsPercentage, so a switch cannot list both
            /// names and either name may print.
            /// </summary>
            Levels = PassedLevelsPercentage,
            PassedLevelCountPercentage,
            Dynamic
        }

        public ProgressType progressType = ProgressType.PassedLevelsPercentage;
        public bool showLockedItems = true;
        public float shopPriceMultiplier = 1f;
        public float dynamicLimit = 1f;
        public float passedLevelsTarget = 100;
    }
}
