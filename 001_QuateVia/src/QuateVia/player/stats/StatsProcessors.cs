using System.Collections.Generic;
using QuateVia.Protobuf.Logging;

namespace QuateVia.player.stats
{
    /// <summary>
    /// The player's item knowledge: how many times each item was answered right at the first try.
    /// </summary>
    public class CurrentPlayerKnowledge : PlayerDataListener
    {
        private readonly string[] letters;
        private readonly Dictionary<string, float> knowledge = new Dictionary<string, float>();

        public CurrentPlayerKnowledge(string[] letters)
        {
            this.letters = letters;
        }

        public override void OnPlayerDataProcessBegin(Player player)
        {
            knowledge.Clear();
            foreach (string letter in letters)
                knowledge[letter.ToLowerInvariant()] = 0f;
        }

        public override bool OnPlayerDataProcessTrial(Player player, ProtoMiniLogTrial trial, ProtoMiniLog log)
        {
            if (trial.target != null)
            {
                float value;
                knowledge.TryGetValue(trial.target, out value);
                knowledge[trial.target] = value + (trial.correct ? 1f : 0f);
            }
            return true;
        }

        public override void OnPlayerDataProcessEnd(Player player)
        {
            PlayerKnowledge.Clear();
            foreach (KeyValuePair<string, float> item in knowledge)
                PlayerKnowledge.SetItemKnowledge(item.Key, item.Value);
        }
    }

    /// <summary>
    /// Counts the levels played and the trials right at the first try, and the letters learned (answered right four times).
    /// </summary>
    public class EkapeliAlkuPlayerStatsProvider : PlayerDataListener, IPlayerStatsProvider
    {
        private readonly string[] letters;
        private readonly Dictionary<string, int> correctLetters = new Dictionary<string, int>();
        private int logs;
        private int trials;
        private int correct;

        public EkapeliAlkuPlayerStatsProvider(string[] letters)
        {
            this.letters = letters;
        }

        public override void OnPlayerDataProcessBegin(Player player)
        {
            logs = trials = correct = 0;
            correctLetters.Clear();
        }

        public override bool OnPlayerDataProcessLog(Player player, ProtoMiniLog log)
        {
            logs++;
            trials += log.trials.Count;
            correct += log.GetCorrectTrialCount();
            return true;
        }

        public override bool OnPlayerDataProcessTrial(Player player, ProtoMiniLogTrial trial, ProtoMiniLog log)
        {
            if (trial.correct && IsOneOf(trial.target, letters))
            {
                int count;
                correctLetters.TryGetValue(trial.target.ToUpperInvariant(), out count);
                correctLetters[trial.target.ToUpperInvariant()] = count + 1;
            }
            return true;
        }

        public override void OnPlayerDataProcessEnd(Player player)
        {
            int learned = 0;
            foreach (int count in correctLetters.Values)
            {
                if (count >= 4)
                    learned++;
            }
            player.progressOverview.stats["levelsPlayed"] = logs;
            player.progressOverview.stats["correctPercentage"] = trials > 0 ? 100f * correct / trials : 0f;
            player.progressOverview.stats["lettersLearned"] = learned;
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
            minutes += log.GetLevelTime();
            string key = "level " + log.levelName;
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
    public class LetterLearnedGraph : PlayerDataListener
    {
        private readonly string[] letters;
        private readonly Dictionary<string, int> correctLetters = new Dictionary<string, int>();
        private readonly List<float> points = new List<float>();

        public LetterLearnedGraph(string[] letters)
        {
            this.letters = letters;
        }

        public override void OnPlayerDataProcessBegin(Player player)
        {
            correctLetters.Clear();
            points.Clear();
        }

        public override bool OnPlayerDataProcessTrial(Player player, ProtoMiniLogTrial trial, ProtoMiniLog log)
        {
            if (trial.correct && IsOneOf(trial.target, letters))
            {
                int count;
                correctLetters.TryGetValue(trial.target.ToUpperInvariant(), out count);
                correctLetters[trial.target.ToUpperInvariant()] = count + 1;
            }
            return true;
        }

        public override bool OnPlayerDataEndProcessLog(Player player, ProtoMiniLog log)
        {
            int learned = 0;
            foreach (int count in correctLetters.Values)
            {
                if (count >= 4)
                    learned++;
            }
            points.Add(learned);
            return true;
        }

        public override void OnPlayerDataProcessEnd(Player player)
        {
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
            points.Add(log.trials.Count > 0 ? 100f * log.GetCorrectTrialCount() / log.trials.Count : 0f);
            return true;
        }

        public override void OnPlayerDataProcessEnd(Player player)
        {
            player.progressOverview.graphs["readingLevel"] = new List<float>(points);
        }
    }
}
