/*
 * Turns a player's logged levels and trials into item knowledge and into the summary kept in the
 * player's progress overview. Each listener resets its own counters in OnPlayerDataProcessBegin,
 * adds to them from the per-log and per-trial callbacks, and writes its results in
 * OnPlayerDataProcessEnd, so one pass reflects only the data fed since its last Begin.
 * CorrectLettersListener holds the shared letter counting: EkapeliAlkuPlayerStatsProvider reports
 * the learned total once, while LetterLearnedGraph records it after each log. Stats go under fixed
 * keys in progressOverview.stats and graph points under progressOverview.graphs, and the
 * end-of-pass writes replace earlier values under the same key.
 */
using System.Collections.Generic;
using QuateVia.Protobuf.Logging;

namespace QuateVia.player.stats
{
    /// <summary>
    /// The player's item knowledge: how many times each item was answered right at the first try.
    /// </summary>
    public class CurrentPlayerKnowledge : PlayerDataListener
    {
        /// <summary>
        /// Letters as given; trial targets are matched against them through IsOneOf, and knowledge
        /// keys use their lower-case form.
        /// </summary>
        private readonly string[] letters;
        private readonly Dictionary<string, float> knowledge = new Dictionary<string, float>();

        public CurrentPlayerKnowledge(string[] letters)
        {
            this.letters = letters;
        }

        public override void OnPlayerDataProcessBegin(Player player)
        {
            // Every letter starts at 0, so letters never answered still appear in the knowledge
            // with 0; keys are lower case, e.g. "A" becomes "a".
            knowledge.Clear();
            foreach (string letter in letters)
                knowledge[letter.ToLowerInvariant()] = 0f;
        }

        public override bool OnPlayerDataProcessTrial(Player player, ProtoMiniLogTrial trial, ProtoMiniLog log)
        {
            if (trial.target != null)
            {
                // Targets that are letters are lower-cased to meet the keys seeded in Begin; other
                // targets keep their case and get their own key when first seen.
                string item = IsOneOf(trial.target, letters) ? trial.target.ToLowerInvariant() : trial.target;
                float value;
                // A missing key leaves value at 0, so a wrong first trial still creates the item
                // at 0. Example: letters {"A"} and trials A right, A wrong, A right give a = 2.
                knowledge.TryGetValue(item, out value);
                knowledge[item] = value + (trial.correct ? 1f : 0f);
            }
            return true;
        }

        public override void OnPlayerDataProcessEnd(Player player)
        {
            // The stored knowledge is cleared first so that only this pass's counts remain.
            PlayerKnowledge.Clear();
            foreach (KeyValuePair<string, float> item in knowledge)
                PlayerKnowledge.SetItemKnowledge(item.Key, item.Value);
        }
    }

    /// <summary>
    /// Counts, trial by trial, the right answers to each of the letters; a letter answered right four times is learned.
    /// </summary>
    public abstract class CorrectLettersListener : PlayerDataListener
    {
        private readonly string[] letters;
        private readonly Dictionary<string, int> correctLetters = new Dictionary<string, int>();

        protected CorrectLettersListener(string[] letters)
        {
            this.letters = letters;
        }

        protected int LearnedLetters
        {
            get
            {
                int learned = 0;
                // Example: counts A = 5, B = 3, C = 4 give 2, since only A and C reach 4.
                foreach (int count in correctLetters.Values)
                {
                    if (count >= 4)
                        learned++;
                }
                return learned;
            }
        }

        public override void OnPlayerDataProcessBegin(Player player)
        {
            correctLetters.Clear();
        }

        public override bool OnPlayerDataProcessTrial(Player player, ProtoMiniLogTrial trial, ProtoMiniLog log)
        {
            // Only right trials on one of the letters count; keys are upper case, so "a" and "A"
            // add to the same letter.
            if (trial.correct && IsOneOf(trial.target, letters))
                CountUp(correctLetters, trial.target.ToUpperInvariant());
            return true;
        }
    }

    /// <summary>
    /// Counts the levels played and the trials right at the first try, and the letters learned (answered right four times).
    /// </summary>
    public class EkapeliAlkuPlayerStatsProvider : CorrectLettersListener, IPlayerStatsProvider
    {
        private int logs;
        private int trials;
        private int correct;

        public EkapeliAlkuPlayerStatsProvider(string[] letters) : base(letters)
        {
        }

        public override void OnPlayerDataProcessBegin(Player player)
        {
            // The base call clears the letter counts; without it, letters from the previous pass
            // would carry over into LearnedLetters.
            base.OnPlayerDataProcessBegin(player);
            logs = trials = correct = 0;
        }

        public override bool OnPlayerDataProcessLog(Player player, ProtoMiniLog log)
        {
            logs++;
            trials += log.trials.Count;
            correct += log.GetCorrectTrialCount();
            return true;
        }

        public override void OnPlayerDataProcessEnd(Player player)
        {
            player.progressOverview.stats["levelsPlayed"] = logs;
            // Example: 24 right of 30 trials give 80. With no trials the share is 0 instead of the
            // NaN that 0/0 would give.
            player.progressOverview.stats["correctPercentage"] = trials > 0 ? 100f * correct / trials : 0f;
            player.progressOverview.stats["lettersLearned"] = LearnedLetters;
        }
    }

    /// <summary>
    /// Counts the levels played and the share of trials right at the first try; with countPlayTime the minutes played,
    /// with perLevelStats each level's share.
    /// </summary>
    public class GraphoLearnPlayerStatsProvider : PlayerDataListener, IPlayerStatsProvider
    {
        public bool showCorrectPercentageSorting;

        private readonly bool countPlayTime;
        private readonly bool perLevelStats;
        private int logs;
        private int trials;
        private int correct;
        private float minutes;

        public GraphoLearnPlayerStatsProvider(bool countPlayTime, bool perLevelStats)
        {
            this.countPlayTime = countPlayTime;
            this.perLevelStats = perLevelStats;
        }

        public override void OnPlayerDataProcessBegin(Player player)
        {
            logs = trials = correct = 0;
            minutes = 0f;
        }

        public override bool OnPlayerDataProcessLog(Player player, ProtoMiniLog log)
        {
            logs++;
            trials += log.trials.Count;
            correct += log.GetCorrectTrialCount();
            // Summed for every log, but stored only when countPlayTime is set.
            minutes += log.GetLevelTime();
            string key = "level " + log.levelName;
            // Per-level share of right trials, e.g. 7 of 10 gives 70; empty levels are skipped,
            // and a level key already in the stats is kept, so later logs with the same level name
            // do not overwrite it.
            if (perLevelStats && log.trials.Count > 0 && !player.progressOverview.stats.ContainsKey(key))
                player.progressOverview.stats[key] = 100f * log.GetCorrectTrialCount() / log.trials.Count;
            return true;
        }

        public override void OnPlayerDataProcessEnd(Player player)
        {
            player.progressOverview.stats["levelsPlayed"] = logs;
            player.progressOverview.stats["correctPercentage"] = trials > 0 ? 100f * correct / trials : 0f;
            if (countPlayTime)
                player.progressOverview.stats["playMinutes"] = minutes;
        }
    }

    /// <summary>
    /// A point for each level, oldest first: the letters learned (answered right four times) by then.
    /// </summary>
    public class LetterLearnedGraph : CorrectLettersListener
    {
        private readonly List<float> points = new List<float>();

        public LetterLearnedGraph(string[] letters) : base(letters)
        {
        }

        public override void OnPlayerDataProcessBegin(Player player)
        {
            base.OnPlayerDataProcessBegin(player);
            points.Clear();
        }

        public override bool OnPlayerDataEndProcessLog(Player player, ProtoMiniLog log)
        {
            // One point per log: the number of letters at four or more right answers at the moment
            // this runs.
            points.Add(LearnedLetters);
            return true;
        }

        public override void OnPlayerDataProcessEnd(Player player)
        {
            // A copy is stored because points is cleared and reused by the next pass.
            player.progressOverview.graphs["lettersLearned"] = new List<float>(points);
        }
    }

    /// <summary>
    /// A point for each level, oldest first: its share of trials right at the first try.
    /// </summary>
    public class ReadingLevelGraph : PlayerDataListener
    {
        private readonly List<float> points = new List<float>();

        public override void OnPlayerDataProcessBegin(Player player)
        {
            points.Clear();
        }

        public override bool OnPlayerDataProcessLog(Player player, ProtoMiniLog log)
        {
            // Empty levels give 0; otherwise the share of right trials, e.g. 3 of 4 gives 75.
            points.Add(log.trials.Count > 0 ? 100f * log.GetCorrectTrialCount() / log.trials.Count : 0f);
            return true;
        }

        public override void OnPlayerDataProcessEnd(Player player)
        {
            player.progressOverview.graphs["readingLevel"] = new List<float>(points);
        }
    }
}
