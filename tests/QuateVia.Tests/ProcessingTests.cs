/*
 * Writes ProtoMiniLog level logs into the current player, runs the game's player data processor,
 * and checks what it derives: alerts, progress overview stats and graphs, per-item knowledge, and
 * adaptation triggers with their content limits. Log builds one log per call, with an end time
 * daysAgo before now, a start time minutes before that, and trials marked correct when target
 * equals answer. Process is called repeatedly within a test, and each assertion checks the state
 * derived from all logs added so far, so the order of Log and Process calls matters.
 */
using System;
using System.Collections.Generic;
using QuateVia.adaptation.dimension;
using QuateVia.game;
using QuateVia.levels;
using QuateVia.player;
using QuateVia.Protobuf.Logging;
using Xunit;

namespace QuateVia.Tests
{
    public class ProcessingTests : GameTest
    {
        private static Player Player
        {
            get { return PlayerHandler.CurrentPlayer; }
        }

        private static void Log(string level, double daysAgo, float minutes, params (string target, string answer)[] trials)
        {
            // Example: daysAgo 9 gives now minus 777,600,000 ms; with minutes 12 the start time is
            // 720,000 ms earlier than that.
            long end = DateTime.UtcNow.UnixTimeStampMilliSeconds() - (long)TimeSpan.FromDays(daysAgo).TotalMilliseconds;
            ProtoMiniLog log = new ProtoMiniLog { levelName = level, endDate = end, startDate = end - (long)(minutes * 60000) };
            foreach (var t in trials)
                log.trials.Add(new ProtoMiniLogTrial { target = t.target, answer = t.answer, correct = t.target == t.answer });
            Player.MiniLogs.AddMiniLog(log);
        }

        private static void Process()
        {
            GameSettings.PlayerDataProcessor.ProcessPlayerData(Player);
        }

        [Fact]
        public void ProcessingGivesTheAlertsAndKnowledgeTheLogsShow()
        {
            StartGame(GameID.GraphoLearn);
            // These two levels were played 8 and 9 days ago, took 11 and 12 minutes, and have 2 of
            // 6 trials correct. Together they raise all three alerts in this order.
            Log("Practice:Letters 1", 9, 12, ("a", "a"), ("i", "s"), ("s", "a"), ("t", "a"));
            Log("Practice:Letters 2", 8, 11, ("a", "a"), ("i", "e"));
            Process();
            Assert.Equal(new[] { "notPlayedLately", "overallPercentageLow", "longLevelTimes" }, Player.progressOverview.alerts);
            Assert.Equal(2f, Player.progressOverview.stats["levelsPlayed"]);

            // One recent, two-minute level with all six trials correct clears every alert.
            Log("Practice:Letters 3", 0, 2, ("a", "a"), ("i", "i"), ("s", "s"), ("t", "t"), ("u", "u"), ("o", "o"));
            Process();
            Assert.Empty(Player.progressOverview.alerts);

            // The settings of another game are loaded while the same player is kept.
            GameSettings.LoadSettings(GameID.Ekapeli_Emma);
            Log("Words:Words 1", 0, 2, ("kala", "alak"), ("talo", "olat"), ("a", "o"), ("a", "e"), ("a", "u"));
            Log("DurationPractice:Duration 1", 0, 2, ("a", "a"), ("u", "i"), ("s", "t"));
            Process();
            // Two reversed words in "Words 1" do not raise reverseReading yet; the third reversal,
            // in "Words 2", does.
            Assert.Equal(new[] { "letterMistakes:A", "auditoryDuration" }, Player.Alerts.All);
            Log("Words:Words 2", 0, 2, ("sika", "akis"));
            Process();
            Assert.Contains("reverseReading", Player.Alerts.All);
            // "b" never appears in any log, so its knowledge is 0.
            Assert.Equal(4f, PlayerKnowledge.GetItemKnowledge("a"));
            Assert.Equal(0f, PlayerKnowledge.GetItemKnowledge("b"));
            // Graph values are rounded to one decimal before comparing, so 33.3 matches a value
            // such as 33.33.
            Assert.Equal(new List<float> { 25f, 50f, 100f, 0f, 33.3f, 0f }, Player.progressOverview.graphs["readingLevel"].ConvertAll(p => (float)Math.Round(p, 1)));

            // Mistakes older than the last twenty levels no longer alert; an upper-case letter counts for the seeded letter.
            Log("Words:Words 3", 0, 2, ("A", "A"));
            for (int i = 0; i < 20; i++) Log("Words:Words 1", 0, 1);
            Process();
            Assert.DoesNotContain("reverseReading", Player.Alerts.All);
            Assert.DoesNotContain("letterMistakes:A", Player.Alerts.All);
            // One more correct "A" raises the knowledge of "a" from 4 to 5.
            Assert.Equal(5f, PlayerKnowledge.GetItemKnowledge("a"));
        }

        [Fact]
        public void DimensionTriggersRunOnceWhenReachedAndLimitsHoldContentUntilThen()
        {
            StartGame(GameID.GraphoLearn);
            DimensionSettings dimensions = GameSettings.dimensionSettings;
            // At first only letter content is allowed.
            Assert.True(dimensions.IsContentAllowed(ContentType.Letters));
            Assert.False(dimensions.IsContentAllowed(ContentType.Syllables));

            List<GameLevel> levels = new List<GameLevel>();
            GameLevels.Instance.GetLevelList(levels);
            HashSet<string> letters = new HashSet<string>();
            // Every item of every letter level is answered correctly four times in a single log.
            foreach (GameLevel level in levels.FindAll(l => l.settings.contentType == ContentType.Letters))
                letters.UnionWith(level.content);
            List<(string, string)> known = new List<(string, string)>();
            foreach (string letter in letters)
                for (int i = 0; i < 4; i++) known.Add((letter, letter));
            Log("Practice:Letters 1", 0, 2, known.ToArray());
            Process();
            // The processor runs twice, but the level queue holds the syllable level once, so the
            // trigger fires only once.
            Process();
            Assert.True(Player.progress.CheckAdaptationTriggers(new[] { "syllable_training" }));
            Assert.Equal(new List<string> { "SyllableTraining:Syllable training 1" }, Player.progress.GetSetting(ProgressID.levelQueue, new List<string>()));
            Assert.True(dimensions.IsContentAllowed(ContentType.Syllables));
            Assert.False(dimensions.IsContentAllowed(ContentType.Words));

            // Twenty-one logs of this level add nothing to the queue, while eighteen logs of the
            // next level add the demo level.
            for (int i = 0; i < 21; i++) Log("Stream 1:Tavut 1", 0, 1);
            Process();
            Assert.Single(Player.progress.GetSetting(ProgressID.levelQueue, new List<string>()));
            for (int i = 0; i < 18; i++) Log("Stream 5:Sanat 1", 0, 1);
            Process();
            Assert.Contains("Demo:Minimal pair demo 1", Player.progress.GetSetting(ProgressID.levelQueue, new List<string>()));

            HashSet<string> words = new HashSet<string>();
            foreach (GameLevel level in levels.FindAll(l => l.settings.contentType == ContentType.Words))
                words.UnionWith(level.content);
            known.Clear();
            foreach (string word in words)
                for (int i = 0; i < 4; i++) known.Add((word, word));
            // Answering every word item correctly four times reaches the fluency trigger. It
            // switches the levels file, makes a fluency level loadable, disallows letters and sets
            // the knowledge limit to 6.
            Log("Stream 5:Sanat 1", 0, 2, known.ToArray());
            Process();
            Assert.Contains("[Warning] Fluency trigger reached", log.ToString());
            Assert.Equal("levels/fluency_levels.txt", Player.progress.GetSetting(ProgressID.LevelsFile, ""));
            Assert.NotNull(GameLevels.Instance.GetLevel("Fluency:Fluency 2"));
            Assert.False(dimensions.IsContentAllowed(ContentType.Letters));
            Assert.Equal(6f, Player.progress.GetSetting(ProgressID.adaptationItemKnowledgeLimit, 0f));
        }
    }
}
