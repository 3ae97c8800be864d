using System;
using System.Collections.Generic;
using QuateVia.player.stats;
using QuateVia.Protobuf.Logging;

namespace QuateVia.player.alerts
{
    /// <summary>
    /// Alerts when fewer than half of the trials of the last ten levels were right at the first try.
    /// </summary>
    public class OverallPercentageAlertProcessor : PlayerDataListener
    {
        public const string Alert = "overallPercentageLow";
        private readonly string alert;
        private readonly int logCount;
        private readonly string streamName;
        private int logs;
        private int trials;
        private int correct;

        public OverallPercentageAlertProcessor() : this(Alert, 10, null)
        {
        }

        /// <summary>
        /// Counts only the levels of the stream, when one is given.
        /// </summary>
        protected OverallPercentageAlertProcessor(string alert, int logCount, string streamName)
        {
            this.alert = alert;
            this.logCount = logCount;
            this.streamName = streamName;
        }

        public override void OnPlayerDataProcessBegin(Player player)
        {
            // Counts restart on each run; the alert is removed first so it goes away once the
            // condition no longer holds.
            logs = trials = correct = 0;
            player.Alerts.Remove(alert);
        }

        public override bool OnPlayerDataProcessLog(Player player, ProtoMiniLog log)
        {
            // With a stream, levels named otherwise are passed over and not counted toward
            // logCount; the walk still goes on.
            if (streamName != null && (log.levelName == null || !log.levelName.StartsWith(streamName + ":")))
                return true;
            trials += log.trials.Count;
            correct += log.GetCorrectTrialCount();
            // Stops after logCount counted levels; these are the last ones only when the listener
            // is registered backwards.
            return ++logs < logCount;
        }

        public override void OnPlayerDataProcessEnd(Player player)
        {
            // Strictly under half: 5 right of 10 raises nothing, and no trials raise nothing.
            if (trials > 0 && correct < trials * 0.5f)
                player.Alerts.Add(alert);
        }
    }

    /// <summary>
    /// Alerts when the last level was played more than a week ago.
    /// </summary>
    public class LastPlayedAlertProcessor : PlayerDataListener
    {
        public const string Alert = "notPlayedLately";

        public override void OnPlayerDataProcessBegin(Player player)
        {
            player.Alerts.Remove(Alert);
        }

        public override bool OnPlayerDataProcessLog(Player player, ProtoMiniLog log)
        {
            // Only the first log walked is looked at, then false ends it; endDate is in
            // milliseconds. With no logs no alert is raised.
            if (DateTime.UtcNow.UnixTimeStampMilliSeconds() - log.endDate > TimeSpan.FromDays(7).TotalMilliseconds)
                player.Alerts.Add(Alert);
            return false;
        }
    }

    /// <summary>
    /// Alerts when the last five levels took over ten minutes on average.
    /// </summary>
    public class LevelTimeAlertProcessor : PlayerDataListener
    {
        public const string Alert = "longLevelTimes";
        private int logs;
        private float minutes;

        public override void OnPlayerDataProcessBegin(Player player)
        {
            logs = 0;
            minutes = 0f;
            player.Alerts.Remove(Alert);
        }

        public override bool OnPlayerDataProcessLog(Player player, ProtoMiniLog log)
        {
            minutes += log.GetLevelTime();
            return ++logs < 5;
        }

        public override void OnPlayerDataProcessEnd(Player player)
        {
            // Average of the levels walked, strictly over ten: 60 minutes over 5 levels gives 12
            // and raises it.
            if (logs > 0 && minutes / logs > 10f)
                player.Alerts.Add(Alert);
        }
    }

    /// <summary>
    /// Alerts, letter by letter, when a letter was answered wrong three times or more in the last twenty levels.
    /// </summary>
    public class LetterMistakeAlertProcessor : PlayerDataListener
    {
        public const string Alert = "letterMistakes";
        private readonly string[] letters;
        private readonly Dictionary<string, int> mistakes = new Dictionary<string, int>();
        private int logs;

        public LetterMistakeAlertProcessor(string[] letters)
        {
            this.letters = letters;
        }

        public override void OnPlayerDataProcessBegin(Player player)
        {
            logs = 0;
            mistakes.Clear();
            player.Alerts.Remove(Alert);
        }

        public override bool OnPlayerDataProcessTrial(Player player, ProtoMiniLogTrial trial, ProtoMiniLog log)
        {
            // Log ends are counted apart from trials, so this keeps trials past the twentieth
            // level out.
            if (logs >= 20)
                return false;
            if (!trial.correct && IsOneOf(trial.target, letters))
                CountUp(mistakes, trial.target.ToUpperInvariant());
            return true;
        }

        public override bool OnPlayerDataEndProcessLog(Player player, ProtoMiniLog log)
        {
            return ++logs < 20;
        }

        public override void OnPlayerDataProcessEnd(Player player)
        {
            foreach (KeyValuePair<string, int> letter in mistakes)
            {
                if (letter.Value >= 3)
                    player.Alerts.Add(Alert + ":" + letter.Key);
            }
        }
    }

    /// <summary>
    /// Alerts when, in the last twenty levels, three answers or more were the asked word read backwards.
    /// </summary>
    public class ReverseReadingAlertProcessor : PlayerDataListener
    {
        public const string Alert = "reverseReading";
        private int reversed;
        private int logs;

        public override void OnPlayerDataProcessBegin(Player player)
        {
            reversed = 0;
            logs = 0;
            player.Alerts.Remove(Alert);
        }

        public override bool OnPlayerDataProcessTrial(Player player, ProtoMiniLogTrial trial, ProtoMiniLog log)
        {
            if (logs >= 20)
                return false;
            // A one-letter target reads the same backwards, so it could never show a reversal.
            // Example: target "saw", answer "WAS" counts.
            if (!trial.correct && trial.target != null && trial.target.Length > 1 && trial.answer != null)
            {
                char[] backwards = trial.target.ToCharArray();
                Array.Reverse(backwards);
                if (string.Equals(new string(backwards), trial.answer, StringComparison.OrdinalIgnoreCase))
                    reversed++;
            }
            return true;
        }

        public override bool OnPlayerDataEndProcessLog(Player player, ProtoMiniLog log)
        {
            return ++logs < 20;
        }

        public override void OnPlayerDataProcessEnd(Player player)
        {
            if (reversed >= 3)
                player.Alerts.Add(Alert);
        }
    }

    /// <summary>
    /// Alerts when fewer than half of the trials of the last five auditory duration levels were right.
    /// </summary>
    public class AuditoryDurationAlertProcessor : OverallPercentageAlertProcessor
    {
        /// <summary>
        /// Hides the base Alert; the base default constructor still uses overallPercentageLow.
        /// </summary>
        public new const string Alert = "auditoryDuration";
        public const string StreamName = "DurationPractice";

        /// <summary>
        /// Counts only levels named DurationPractice:..., the last five of them.
        /// </summary>
        public AuditoryDurationAlertProcessor() : base(Alert, 5, StreamName)
        {
        }
    }
}
