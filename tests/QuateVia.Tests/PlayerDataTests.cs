/*
 * Exercises per-player records: PlayedLevels tries, pass rules, results and stars; progress,
 * played levels and mini logs surviving a restart; and PlayerDataProcessor walking mini logs for
 * its listeners. Levels come from GameLevels, whose settings decide when a level counts as passed
 * and how many stars it can give. The processor test records each callback in order, and each
 * recorder's counters decide when it stops asking for more.
 */
using System.Collections.Generic;
using QuateVia.Analysis;
using QuateVia.levels;
using QuateVia.player;
using QuateVia.player.stats;
using QuateVia.Protobuf.Logging;
using UnityEngine;
using Xunit;

namespace QuateVia.Tests
{
    public class PlayerDataTests : GameTest
    {
        [Fact]
        public void PlayedLevelsAccumulatePassAndGiveStars()
        {
            StartGame();
            GameLevels levels = GameLevels.Instance;
            GameLevel normal = levels.GetLevel("Practice:Letters 1");
            GameLevel always = levels.GetLevel("Practice:Letters 3");
            GameLevel never = levels.GetLevel("Assessment:Assessment 1");
            GameLevel afterTries = levels.GetLevel("StoryRewards:Story 1");
            PlayedLevels played = new PlayedLevels(1);
            int changes = 0;
            played.changedListener += () => changes++;

            // All six AddTimes calls raise changedListener, including those with the empty name
            // and zero counts, yet the record is still empty after those two.
            played.AddTimes("", 1, 1);
            played.AddTimes(normal.FullName, 0, 0);
            Assert.True(played.IsEmpty());
            played.AddTimes(normal.FullName, 1, 0);
            Assert.False(played.IsPassed(normal));
            // Tries add up 0 + 1 + 2 = 3. normal passes only once a pass is counted, always passes
            // on a try without a pass, and never stays unpassed despite a pass.
            played.AddTimes(normal.FullName, 2, 1);
            played.AddTimes(always.FullName, 1, 0);
            played.AddTimes(never.FullName, 1, 1);
            Assert.Equal(6, changes);
            Assert.Equal(3, played.GetTimesTried(normal.FullName));
            Assert.True(played.IsPassed(normal));
            Assert.True(played.IsPassed(always));
            Assert.False(played.IsPassed(never));
            Assert.Equal(0, played.GetTimesPassed(never));
            Assert.False(played.IsPassed((string)null));

            // Results are given as correct, wrong and timestamp; the best one is stamped 200, the
            // result with 9 correct.
            played.LevelPlayed(normal.FullName, 3, 2, 100);
            played.LevelPlayed(normal.FullName, 9, 1, 200);
            played.LevelPlayed(normal.FullName, 0, 4, 300);
            Assert.Equal(200, played.GetBestResult(normal.FullName).timeStamp);
            played.LevelPlayed("Words:Words 1", 0, 4, 400);
            // The unknown Words level's result is returned only when the second argument is true.
            Assert.Null(played.GetBestResult("Words:Words 1"));
            Assert.Equal(400, played.GetBestResult("Words:Words 1", true).timeStamp);
            // Stars for normal come from its stored results unless a result is passed in: 5
            // correct and 0 wrong give 3, while 6 and 4 give 1. An unplayed level has 0,
            // afterTries has 1 without play, and the assessment's single star is its maximum.
            Assert.Equal(2, played.GetLevelStars(normal).stars);
            Assert.Equal(3, played.GetLevelStars(normal, true, new ProtoPlayedLevelResultBuilder(5, 0).Result).stars);
            Assert.Equal(1, played.GetLevelStars(normal, true, new ProtoPlayedLevelResultBuilder(6, 4).Result).stars);
            Assert.Equal(0, played.GetLevelStars(levels.GetLevel("Practice:Letters 2")).stars);
            Assert.Equal(1, played.GetLevelStars(afterTries).stars);
            LevelStars assessment = played.GetLevelStars(never);
            Assert.Equal(1, assessment.stars);
            Assert.Equal(1, assessment.maxStars);

            GameLevelStream practice = levels.GetStream("Practice");
            Assert.Equal(1, played.NextLevelIndex(practice));
            Assert.False(played.IsStreamPassed(practice));
            List<GameLevel> all = new List<GameLevel>();
            levels.GetLevelList(all);
            int active = all.FindAll(l => !l.settings.inactive).Count;
            // Only normal and always are passed, so the share is 2 over the active level count,
            // compared to five decimal places.
            Assert.Equal(2f / active, played.GetPassedPercentage(levels), 5);

            PlayedLevels copy = new PlayedLevels(1);
            // A copy rebuilt from Serialize keeps the tries, all three results and the pass
            // counts.
            copy.Deserialize(played.Serialize());
            Assert.Equal(3, copy.GetTimesTried(normal.FullName));
            Assert.Equal(3, copy.GetLevelResults(normal.FullName).Count);
            Assert.Equal(played.GetTimesPassed(), copy.GetTimesPassed());
        }

        [Fact]
        public void PlayerDataChangedInARunIsThereWhenTheGameStartsAgain()
        {
            StartGame();
            Player player = PlayerHandler.CurrentPlayer;
            // Each kind of player data is changed, one frame runs, and then the host quits, ending
            // the first run.
            player.progress.ChangeCoinCount(12);
            player.progress.SetSetting(ProgressID.shopProgressData, new Dictionary<string, int> { { "Shop", 3 } });
            player.progress.SetSetting(ProgressID.LevelsFile, "levels/fluency_levels.txt");
            player.playedLevels.LevelPlayed("Fluency:Fluency 1", 4, 1, 1000);
            player.playedLevels.AddTimes("Fluency:Fluency 1", 1, 1);
            player.MiniLogs.AddMiniLog(new ProtoMiniLog { levelName = "Fluency:Fluency 1", trials = { new ProtoMiniLogTrial { correct = true } } });
            Frames(1);
            Host.Quit();

            // A reset host on the same data folder starts a second run that must read player 1's
            // data back.
            Host.Reset();
            Host.PersistentDataPath = dataFolder;
            StartGame();
            player = PlayerHandler.CurrentPlayer;
            Assert.Equal(1, player.playerID);
            Assert.Equal(12, player.progress.CoinCount);
            Assert.Equal(3, player.progress.GetSetting(ProgressID.shopProgressData, new Dictionary<string, int>())["Shop"]);
            Assert.True(player.playedLevels.IsPassed("Fluency:Fluency 1"));
            Assert.Equal(4, player.playedLevels.GetBestResult("Fluency:Fluency 1").correct);
            Assert.Equal(1, player.MiniLogs.miniLogs[0].GetCorrectTrialCount());
            // The saved LevelsFile setting is in effect after the restart, so levels from the
            // fluency list are found.
            Assert.NotNull(GameLevels.Instance.GetLevel("Fluency:Fluency 2"));
        }

        [Fact]
        public void ProcessorWalksLogsInItsDirectionAndStopsListenersThatAreDone()
        {
            StartGame();
            Player player = PlayerHandler.CurrentPlayer;
            player.MiniLogs.AddMiniLog(Log("A", "a1", "a2"));
            player.MiniLogs.AddMiniLog(Log("B", "b1"));
            player.MiniLogs.AddMiniLog(Log("C", "c1", "c2"));
            PlayerDataProcessor processor = new PlayerDataProcessor();
            Recorder backwards = new Recorder { logsWanted = 2, trialsWanted = 3 };
            Recorder forwards = new Recorder { logsWanted = 9, trialsWanted = 9 };
            processor.AddListener(backwards);
            // backwards, added with the default argument, walks logs and trials newest first, and
            // forwards, added with false, walks them oldest first. Adding forwards a second time
            // only logs a warning.
            processor.AddListener(forwards, false);
            processor.AddListener(forwards);
            // The alert set on the player appears in progressOverview.alerts after processing.
            player.Alerts.Add("lowPercentage");

            processor.ProcessPlayerData(player);

            Assert.Contains("[Warning] Trying to add already existing data processing listener", log.ToString());
            // backwards' logsWanted of 2 falls to 1 at C and to 0 at B, and its trialsWanted of 3
            // falls to 2, 1, then 0 at b1; after that, A gets only its end call.
            Assert.Equal("begin log:C trial:c2 trial:c1 end:C log:B trial:b1 end:B end:A end", string.Join(" ", backwards.heard));
            Assert.Equal("begin log:A trial:a1 trial:a2 end:A log:B trial:b1 end:B log:C trial:c1 trial:c2 end:C end", string.Join(" ", forwards.heard));
            Assert.Equal(new[] { "lowPercentage" }, player.progressOverview.alerts);
        }

        private static ProtoMiniLog Log(string name, params string[] targets)
        {
            ProtoMiniLog log = new ProtoMiniLog { levelName = name };
            foreach (string target in targets) log.trials.Add(new ProtoMiniLogTrial { target = target });
            return log;
        }

        private class ProtoPlayedLevelResultBuilder
        {
            public readonly QuateVia.Protobuf.Player.ProtoPlayedLevelResult Result;

            public ProtoPlayedLevelResultBuilder(int correct, int wrong)
            {
                Result = new QuateVia.Protobuf.Player.ProtoPlayedLevelResult { correct = correct, wrong = wrong };
            }
        }

        /// <summary>
        /// Records each callback and counts down: a log or trial callback returns false once its
        /// counter reaches zero, telling the processor this listener is done.
        /// </summary>
        private class Recorder : IProcessPlayerData
        {
            public readonly List<string> heard = new List<string>();
            public int logsWanted;
            public int trialsWanted;

            public void OnPlayerDataProcessBegin(Player player) { heard.Add("begin"); }

            public bool OnPlayerDataProcessLog(Player player, ProtoMiniLog log) { heard.Add("log:" + log.levelName); return --logsWanted > 0; }

            public bool OnPlayerDataProcessTrial(Player player, ProtoMiniLogTrial trial, ProtoMiniLog log) { heard.Add("trial:" + trial.target); return --trialsWanted > 0; }

            public bool OnPlayerDataEndProcessLog(Player player, ProtoMiniLog log) { heard.Add("end:" + log.levelName); return true; }

            public void OnPlayerDataProcessEnd(Player player) { heard.Add("end"); }
        }
    }
}
