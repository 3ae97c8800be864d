/*
 * Plain settings holders for player creation, research limits and exports, and a new player's
 * reward; they only carry values and do no work themselves.
 */
namespace QuateVia.game
{
    public class PlayerCreationSettings
    {
        public SceneName playerCreationScene = SceneName.none;
        public bool askPlayerCode;
        public bool validatePlayerCode = true;
        public bool allowTestPlayer;
        public PINType PinSettingType = PINType.None;
    }

    public struct ResearchSettings
    {
        public float limitExtraActivitySeconds;
        public bool automaticProfileExport;
    }

    /// <summary>
    /// What a new player gets: coins and a treasure prefab.
    /// </summary>
    public struct NewPlayerReward
    {
        public int coins;
        public string treasurePrefab;

        /// <summary>
        /// Both fields must be given here; a default struct leaves coins at zero and the prefab
        /// null.
        /// </summary>
        public NewPlayerReward(int coins, string treasurePrefab)
        {
            this.coins = coins;
            this.treasurePrefab = treasurePrefab;
        }
    }
}
