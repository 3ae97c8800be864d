using System;
using QuateVia.game;
using QuateVia.game.Reward;
using QuateVia.levels;
using QuateVia.player;
using QuateVia.Protobuf.Logging;
using UnityEngine;

namespace QuateVia.ingame
{
    /// <summary>
    /// How the last level ended, for the module it returned to: the level, whether it was passed, the coins it gave.
    /// </summary>
    public class LastFinishedLevelInfo
    {
        public readonly GameLevel level;
        public readonly bool passed;
        public readonly int coins;
        public readonly SceneName returnModule;

        public LastFinishedLevelInfo(GameLevel level, bool passed, int coins, SceneName returnModule)
        {
            this.level = level;
            this.passed = passed;
            this.coins = coins;
            this.returnModule = returnModule;
        }
    }

    /// <summary>
    /// Starts a level in its module's scene, records how it went and returns to the module it was started from.
    /// </summary>
    public class GameHandler : MonoBehaviour
    {
        private static GameHandler _instance;

        private SceneName returnModule;

        private LastFinishedLevelInfo lastFinishedLevelInfo;

        public static GameHandler Instance
        {
            get
            {
                // Unity's == also reports a destroyed component as null, so a new GameHandler is
                // added to Game.PersistentObject if the old one is gone.
                if (_instance == null)
                    _instance = Game.PersistentObject.AddComponent<GameHandler>();
                return _instance;
            }
        }

        /// <summary>
        /// The level being played.
        /// </summary>
        public GameLevel CurrentLevel { get; private set; }

        public void StartLevel(GameLevel level)
        {
            SceneName scene;
            GameModule module = level.settings.moduleSettings.gameModule;
            // The module's name must also be a SceneName member. A level without one is logged and
            // not started, and CurrentLevel and returnModule stay unchanged.
            if (module == GameModule.None || !Enum.TryParse(module.ToString(), out scene))
            {
                Debug.LogError("Level " + level.FullName + " has no module to play it in");
                return;
            }
            CurrentLevel = level;
            // This is read before ActivateModule changes the current scene, so LevelFinished goes
            // back to the module the level was started from.
            returnModule = Game.Instance.CurrentSceneName;
            Debug.Log("Starting level " + level.FullName + " in " + scene);
            Game.Instance.ActivateModule(scene);
        }

        /// <summary>
        /// Records a played level (none when canceled: no mini log) and returns to the module it was started from.
        /// </summary>
        public void LevelFinished(bool adaptationPassed, ProtoMiniLog miniLog)
        {
            GameLevel level = CurrentLevel;
            // CurrentLevel is cleared before recording. The local level still holds the level for
            // the rest of this method.
            CurrentLevel = null;
            bool passed = false;
            int coins = 0;
            // A canceled level has no mini log, so nothing is stored for the player and the level
            // counts as not passed with 0 coins.
            if (miniLog != null)
            {
                Player player = PlayerHandler.CurrentPlayer;
                int correct = miniLog.GetCorrectTrialCount();
                LevelPassType passType = level.settings.passSettings.levelPassType;
                // Default takes the adaptation's verdict. NeverPass is never passed, and every
                // other pass type is always passed, whatever the result.
                passed = passType == LevelPassType.Default ? adaptationPassed : passType != LevelPassType.NeverPass;
                player.MiniLogs.AddMiniLog(miniLog);
                // The wrong count is the trials minus the correct ones. For example, 10 trials
                // with 7 right gives 7 right and 3 wrong. Both counts are narrowed to short.
                player.playedLevels.LevelPlayed(level.FullName, (short)correct, (short)(miniLog.trials.Count - correct), miniLog.endDate);
                player.playedLevels.AddTimes(level.FullName, 1, passed ? 1 : 0);
                // Coins depend only on the correct count, not on whether the level was passed.
                coins = GetRewardCoins(correct);
                if (coins != 0)
                    player.progress.ChangeCoinCount(coins);
                // This runs after the log, results, times and coins are all on the player, so the
                // processor sees this level.
                GameSettings.PlayerDataProcessor.ProcessPlayerData(player);
                Debug.Log("Level " + level.FullName + (passed ? " passed" : " not passed") + ", " + correct + "/" + miniLog.trials.Count + " right, " + coins + " coins");
            }
            // This is also set for a canceled level, so the returning module always gets one
            // result to pick up through UseLastFinishedLevelInfo.
            lastFinishedLevelInfo = new LastFinishedLevelInfo(level, passed, coins, returnModule);
            Game.Instance.ActivateModule(returnModule);
        }

        private static int GetRewardCoins(int correct)
        {
            RewardSettings reward = GameSettings.rewardSettings;
            switch (reward.defaultReward)
            {
                case RewardType.Coins:
                    // Example: 7 right with a multiplier of 1.2 gives 8.4, which rounds to 8
                    // coins.
                    return Mathf.RoundToInt(correct * reward.rewardCoinMultiplier);
                case RewardType.ConstantCoins:
                    // A fixed amount, however many trials were right.
                    return reward.constantCoinsRewardAmount;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// How the last level ended, handed over once; null after that or when no level has ended.
        /// </summary>
        public LastFinishedLevelInfo UseLastFinishedLevelInfo()
        {
            // Read and clear, so a second call before the next level ends gets null.
            LastFinishedLevelInfo info = lastFinishedLevelInfo;
            lastFinishedLevelInfo = null;
            return info;
        }
    }
}
