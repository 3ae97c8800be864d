namespace QuateVia.game.Reward
{
    public enum RewardType
    {
        None,
        Coins,
        ConstantCoins,
        CollectCoins
    }

    public enum LevelSummaryType
    {
        Stars,
        CorrectAndWrong
    }

    /// <summary>
    /// What a finished level gives: Coins gives a coin for each correct answer times the multiplier,
    /// ConstantCoins the constant amount, CollectCoins coins collected on the way.
    /// </summary>
    public class RewardSettings
    {
        public RewardType defaultReward = RewardType.Coins;
        /// <summary>
        /// Defaults to 0; set it when defaultReward is ConstantCoins.
        /// </summary>
        public int constantCoinsRewardAmount;
        public float rewardCoinMultiplier = 1f;
        /// <summary>
        /// The default is CorrectAndWrong, not Stars, which is the enum's first value.
        /// </summary>
        public LevelSummaryType levelSummary = LevelSummaryType.CorrectAndWrong;
        public bool hideLevelSummaryDetails;
        public bool hideLevelSummaryPercent;
        public bool showFireworksReward;
    }
}
