/*
 * Exercises level adaptations and the level flow. Helpers build an adaptation straight from a
 * GameLevels entry and drive it trial by trial without any scene, while the flow tests start the
 * game, start a level through GameHandler and feed key presses through the host. Adaptation checks
 * cover trial sizes, item pairing, target orders and pass or fail. Flow checks cover what
 * GameHandler hands back after a level, coins, played-level records and mini logs. Parameter
 * overrides go onto deep copies, so the shared GameLevels entries keep their settings for the
 * later tests.
 */
using System.Collections.Generic;
using System.Linq;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.game.Reward;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.player;
using QuateVia.Protobuf.Logging;
using UnityEngine;
using Xunit;

namespace QuateVia.Tests
{
    public class LevelTests : GameTest
    {
        /// <summary>
        /// DeepCopy keeps the overrides and any content edits off the shared entry. Parameters come
        /// as name/value pairs, so ("backwards", "false") sets one key, and the count must be even
        /// or parameters[i + 1] runs past the end.
        /// </summary>
        private static GameLevel Level(string fullName, params string[] parameters)
        {
            GameLevel level = GameLevels.Instance.GetLevel(fullName).DeepCopy();
            for (int i = 0; i < parameters.Length; i += 2)
                level.adaptationSettings.parameters[parameters[i]] = parameters[i + 1];
            return level;
        }

        private static T Setup<T>(GameLevel level) where T : AdaptationBase, new()
        {
            // The level and its content are set before SetupAdaptation runs, and every test here
            // uses this same order.
            T adaptation = new T { level = level };
            adaptation.SetContent(level.content);
            adaptation.SetupAdaptation();
            return adaptation;
        }

        /// <summary>
        /// Pulls trials until GetNextTrial returns null and finishes each one with the result at
        /// the same index, or with CorrectOnFirst when no results are given. When results are
        /// given, they must cover every trial the adaptation produces or the index goes out of
        /// range.
        /// </summary>
        private static List<Trial> Play(AdaptationBase adaptation, params TrialResult[] results)
        {
            List<Trial> trials = new List<Trial>();
            for (Trial trial = adaptation.GetNextTrial(); trial != null; trial = adaptation.GetNextTrial())
            {
                trials.Add(trial);
                adaptation.TrialFinished(results.Length > 0 ? results[trials.Count - 1] : TrialResult.CorrectOnFirst, 1);
            }
            return trials;
        }

        /// <summary>
        /// Press and release each get a frame of their own, so the game sees both the key going
        /// down and coming up.
        /// </summary>
        private static void Key(KeyCode key)
        {
            Host.Key(key, true);
            Frames(1);
            Host.Key(key, false);
            Frames(1);
        }

        /// <summary>
        /// Three frames let the level scene load before the keys are played, and three more let the
        /// level end. The info is then taken with UseLastFinishedLevelInfo, which the flow test
        /// shows gives it out only once.
        /// </summary>
        private static LastFinishedLevelInfo PlayLevel(string fullName, params KeyCode[] keys)
        {
            GameHandler.Instance.StartLevel(GameLevels.Instance.GetLevel(fullName));
            Frames(3);
            foreach (KeyCode key in keys)
                Key(key);
            Frames(3);
            return GameHandler.Instance.UseLastFinishedLevelInfo();
        }

        [Fact]
        public void MemoryGamePairsGrowFromFirstToLastWithAnImageAndATextItemEach()
        {
            StartGame();
            // Only the image for "a" is registered, so the item named "a" gets that path and every
            // other image item gets null. The missing "i" image is reported in the log.
            Host.RegisterResource("images/letters/a", new Texture2D(1, 1));
            List<Trial> trials = Play(Setup<MemoryGameAdaptation>(GameLevels.Instance.GetLevel("Practice:Letters 1")));

            // The pair counts 2, 3, 4 and 4 give 4, 6, 8 and 8 items, and each pair is one image
            // item plus a text item named "txt_" and the image's name.
            Assert.Equal(new[] { 4, 6, 8, 8 }, trials.Select(t => t.Items.Count));
            foreach (Trial trial in trials)
            {
                Assert.True(trial.IsMultipleChoice);
                foreach (TrialItem image in trial.Items.Where(i => i.itemType == ItemType.IMAGE))
                {
                    Assert.Equal(image.name == "a" ? "images/letters/a" : null, image.Image);
                    Assert.Equal(image.name, trial.Items.Single(i => i.name == "txt_" + image.name && i.itemType == ItemType.TEXT).RichText);
                }
            }
            // At least one trial has its items shuffled, so some image is not directly followed by
            // its own text item.
            Assert.Contains(trials, t => Enumerable.Range(0, t.Items.Count / 2).Any(i => t.Items[2 * i + 1].name != "txt_" + t.Items[2 * i].name));
            Assert.Contains("No image images/letters/i", log.ToString());

            // Even with firstTrialPairs above lastTrialPairs, the item counts still grow, here up
            // to 10. When the content is emptied, no trial is produced at all.
            GameLevel reversed = Level("Stream 10:Lukeminen 2", "firstTrialPairs", "9", "lastTrialPairs", "0");
            Assert.Equal(new[] { 4, 6, 8, 10 }, Play(Setup<MemoryGameAdaptation>(reversed)).Select(t => t.Items.Count));
            reversed.content.Clear();
            Assert.Null(Setup<MemoryGameAdaptation>(reversed).GetNextTrial());
        }

        [Fact]
        public void MemorySpanGrowsEveryTwoTrialsInOrderAndEndsAfterTooManyErrors()
        {
            StartGame();
            AudioClip beep = new AudioClip { name = "piip" };
            // The beep and the "a" sound are registered so that the trial containing "a" plays its
            // instructions as beep, a, beep.
            Host.RegisterResource("sound/effects/piip", beep);
            Host.RegisterResource("sound/a", new AudioClip { name = "a" });
            MemorySpanTaskAdaptation span = Setup<MemorySpanTaskAdaptation>(GameLevels.Instance.GetLevel("Practice:Letters 3"));
            List<Trial> trials = Play(span);
            Trial withA = trials.First(t => ((TrialItemWithOrder)t.Items.Single(i => i.name == "a")).correctOrder >= 0);
            Assert.Equal(new[] { "piip", "a", "piip" }, withA.soundInstructions.Select(s => s.GetClip().name));
            // The reversed content serves the shuffle check below: at least one trial must list
            // its items in a different order than this.
            List<string> reversedContent = Enumerable.Reverse(span.level.content).ToList();
            // Targets are the items with correctOrder 0 or more, and every trial has 8 items in
            // all. The target count rises by one every two trials, from 2 to 6 over ten trials.
            Assert.Equal(new[] { 2, 2, 3, 3, 4, 4, 5, 5, 6, 6 }, trials.Select(t => t.Items.Count(i => ((TrialItemWithOrder)i).correctOrder >= 0)));
            foreach (Trial trial in trials)
            {
                List<int> orders = trial.Items.Select(i => ((TrialItemWithOrder)i).correctOrder).Where(o => o >= 0).OrderBy(o => o).ToList();
                // Sorted target orders must run 0, 1, ... n-1 with no gaps or repeats.
                Assert.Equal(Enumerable.Range(0, orders.Count), orders);
                Assert.Equal(8, trial.Items.Count);
            }
            Assert.Contains(trials, t => !t.Items.Select(i => i.name).SequenceEqual(reversedContent));
            Assert.True(span.IsLevelPassed());

            Trial forwards = Setup<MemorySpanTaskAdaptation>(Level("Stream 5:Sanat 3", "backwards", "false")).GetNextTrial();
            Trial backwards = Setup<MemorySpanTaskAdaptation>(Level("Stream 5:Sanat 3")).GetNextTrial();
            Assert.Equal(new[] { "sieni", "tuli", "kuu", "sika", "talo", "kala" }, backwards.Items.Select(i => i.name));
            // Both first trials have two targets, so an item at order k going forwards must sit at
            // 1 - k going backwards, swapping 0 and 1. Items that are not targets stay at -1
            // either way.
            for (int i = 0; i < 6; i++)
            {
                int order = ((TrialItemWithOrder)forwards.Items[i]).correctOrder;
                Assert.Equal(order < 0 ? -1 : 1 - order, ((TrialItemWithOrder)backwards.Items[i]).correctOrder);
            }

            TrialResult right = TrialResult.CorrectOnFirst, wrong = TrialResult.Wrong;
            span = Setup<MemorySpanTaskAdaptation>(GameLevels.Instance.GetLevel("Practice:Letters 3"));
            // The fifth trial is flagged as practice before it finishes. The run stops after the
            // seventh result with no trials left and the level failed, which the test name puts
            // down to too many errors.
            List<TrialResult> results = new List<TrialResult> { right, wrong, wrong, right, wrong, wrong, wrong };
            int played = 0;
            for (Trial trial = span.GetNextTrial(); trial != null; trial = span.GetNextTrial())
            {
                trial.practiceTrial = played == 4;
                span.TrialFinished(results[played++], 1);
            }
            Assert.Equal(7, played);
            Assert.Equal(0, span.GetTrialsLeft());
            Assert.False(span.IsLevelPassed());

            GameLevel few = Level("Stream 5:Sanat 3");
            // Three of the six words are removed, leaving fewer words than the larger spans, and
            // the target orders must still stay contiguous.
            few.content.RemoveRange(3, 3);
            foreach (Trial trial in Play(Setup<MemorySpanTaskAdaptation>(few)))
            {
                List<int> orders = trial.Items.Select(i => ((TrialItemWithOrder)i).correctOrder).Where(o => o >= 0).OrderBy(o => o).ToList();
                Assert.Equal(Enumerable.Range(0, orders.Count), orders);
            }
        }

        [Fact]
        public void LevelStartedFromTheGameIsPlayedWithKeysRecordedAndHandedBackOnce()
        {
            Ekapeli game = StartGame();
            Player player = PlayerHandler.CurrentPlayer;
            GameLevel level = GameLevels.Instance.GetLevel("Stream 0:Kirjaimet 1");
            // Starting this level switches to the memory game scene. No finished-level info exists
            // until the level ends.
            GameHandler.Instance.StartLevel(level);
            Frames(3);
            Assert.Equal(SceneName.MemoryGame, game.CurrentSceneName);
            Assert.Null(GameHandler.Instance.UseLastFinishedLevelInfo());
            // Y and then N answer the two trials, the first right and the second wrong, which the
            // mini log and the wrong count confirm below.
            Key(KeyCode.Y);
            Key(KeyCode.N);
            Frames(3);

            Assert.Equal(SceneName.PlayerSelection, game.CurrentSceneName);
            Assert.NotNull(GameObject.Find("Stone"));
            LastFinishedLevelInfo info = GameHandler.Instance.UseLastFinishedLevelInfo();
            Assert.Same(level, info.level);
            Assert.True(info.passed);
            Assert.Equal(1, info.coins);
            Assert.Equal(SceneName.PlayerSelection, info.returnModule);
            // Asking a second time returns null, because the info is handed back only once.
            Assert.Null(GameHandler.Instance.UseLastFinishedLevelInfo());

            Assert.Equal(1, player.progress.CoinCount);
            Assert.True(player.playedLevels.IsPassed(level));
            Assert.Equal(1, player.playedLevels.GetLevelResults(level.FullName).Single().wrong);
            ProtoMiniLog miniLog = player.MiniLogs.miniLogs.Last();
            Assert.Equal(level.FullName, miniLog.levelName);
            Assert.Equal(new[] { true, false }, miniLog.trials.Select(t => t.correct));
            // Splitting each target on spaces counts its parts: 2 in the first trial and 3 in the
            // second.
            Assert.Equal(new[] { 2, 3 }, miniLog.trials.Select(t => t.target.Split(' ').Length));
            Assert.Contains("Trial 2: ", log.ToString());
        }

        [Fact]
        public void PassRulesRewardsCancelAndLevelsWithoutModule()
        {
            Ekapeli game = StartGame();
            Player player = PlayerHandler.CurrentPlayer;
            RewardSettings reward = GameSettings.rewardSettings;

            // Escape after one answer cancels the level. It fails, returns to player selection,
            // and leaves neither a mini log nor a played-level record.
            LastFinishedLevelInfo canceled = PlayLevel("Practice:Letters 3", KeyCode.Y, KeyCode.Escape);
            Assert.False(canceled.passed);
            Assert.Equal(SceneName.PlayerSelection, game.CurrentSceneName);
            Assert.Empty(player.MiniLogs.miniLogs);
            Assert.True(player.playedLevels.IsEmpty());

            // With constant coins, 5 coins are paid even though this level is not passed.
            reward.defaultReward = RewardType.ConstantCoins;
            reward.constantCoinsRewardAmount = 5;
            LastFinishedLevelInfo never = PlayLevel("Assessment:Assessment 1", KeyCode.Y, KeyCode.Y, KeyCode.Y, KeyCode.Y);
            Assert.False(never.passed);
            Assert.Equal(5, never.coins);

            reward.defaultReward = RewardType.None;
            Assert.True(PlayLevel("Practice:Letters 3", KeyCode.N, KeyCode.N).passed);

            reward.defaultReward = RewardType.Coins;
            // With a multiplier of 3, the failed level pays 3 coins. The total of 8 is 5 + 0 + 3,
            // and the three mini logs come from the three levels played after the cancel. The
            // cancelled try is not counted, so Letters 3 has been tried once.
            reward.rewardCoinMultiplier = 3f;
            LastFinishedLevelInfo failed = PlayLevel("Stream 1:Muisti 1", KeyCode.Y, KeyCode.N, KeyCode.N, KeyCode.N);
            Assert.False(failed.passed);
            Assert.Equal(3, failed.coins);
            Assert.Equal(8, player.progress.CoinCount);
            Assert.Equal(3, player.MiniLogs.miniLogs.Count);
            Assert.Equal(1, player.playedLevels.GetTimesTried("Practice:Letters 3"));

            // A level with no module gives null info, logs an error and leaves the scene
            // unchanged.
            Assert.Null(PlayLevel("Stream 0:Kirjaimet 2"));
            Assert.Contains("[Error] Level Stream 0:Kirjaimet 2 has no module", log.ToString());
            Assert.Equal(SceneName.PlayerSelection, game.CurrentSceneName);
        }
    }
}
