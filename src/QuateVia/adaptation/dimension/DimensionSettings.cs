using System.Collections.Generic;
using QuateVia.game;
using QuateVia.levels;
using QuateVia.player;
using QuateVia.player.stats;
using QuateVia.Protobuf.Logging;
using UnityEngine;

namespace QuateVia.adaptation.dimension
{
    public enum ContentType
    {
        Letters,
        Syllables,
        Words
    }

    public enum RequirementType
    {
        none,
        knowsCharacters
    }

    /// <summary>
    /// The content dimensions of the levels. Once activated, each processing of the player's data measures, per
    /// content type, the share of its items known and the levels played, and turns on the triggers that reach
    /// their limits; limits keep a content type's levels off until their triggers are on.
    /// </summary>
    public class DimensionSettings : PlayerDataListener
    {
        public RequirementType generalDimensionContentRequirement;
        public bool generalDimensionShowLearnedLetters;
        public float generalDimensionLettersOnlyLimit;

        private readonly Dictionary<ContentType, float> minContentChance = new Dictionary<ContentType, float>();
        private readonly List<DimensionTrigger> triggers = new List<DimensionTrigger>();
        private readonly List<DimensionLimit> limits = new List<DimensionLimit>();
        private readonly Dictionary<string, int> correctAnswers = new Dictionary<string, int>();
        private readonly Dictionary<ContentType, int> levelsPlayed = new Dictionary<ContentType, int>();

        public void SetMinContentChance(ContentType type, float chance)
        {
            minContentChance[type] = chance;
        }

        /// <summary>
        /// Content types never set give 0.
        /// </summary>
        public float GetMinContentChance(ContentType type)
        {
            float chance;
            return minContentChance.TryGetValue(type, out chance) ? chance : 0f;
        }

        public void AddDimensionTrigger(DimensionTrigger trigger)
        {
            triggers.Add(trigger);
        }

        public void AddDimensionLimit(DimensionLimit limit)
        {
            limits.Add(limit);
        }

        public void Activate()
        {
            // Registers for player data processing; until then no counts are kept and no triggers
            // turn on.
            GameSettings.PlayerDataProcessor.AddListener(this);
        }

        /// <summary>
        /// Whether the player's levels may hold this content: its dimension is on, and each of its limits has its
        /// triggers on or is not yet reached by the levels of this content played.
        /// </summary>
        public bool IsContentAllowed(ContentType type)
        {
            Player player = PlayerHandler.CurrentPlayer;
            if (player == null)
                return true;
            // Content turned off for this player is never allowed, whatever the limits.
            if (player.progress.GetSetting(ProgressID.dimensionsOff, new List<ContentType>()).Contains(type))
                return false;
            foreach (DimensionLimit limit in limits)
            {
                // A limit blocks only while its triggers are off and the played count has reached
                // it: limit 3 with 3 levels played blocks.
                if (limit.contentType == type && !player.progress.CheckAdaptationTriggers(limit.triggerIDs) && GetLevelsPlayed(type) >= limit.levelLimit)
                    return false;
            }
            return true;
        }

        public int GetLevelsPlayed(ContentType type)
        {
            int count;
            return levelsPlayed.TryGetValue(type, out count) ? count : 0;
        }

        public override void OnPlayerDataProcessBegin(Player player)
        {
            // Counts restart on each processing so that they are not added onto the last run's.
            correctAnswers.Clear();
            levelsPlayed.Clear();
        }

        public override bool OnPlayerDataProcessLog(Player player, ProtoMiniLog log)
        {
            GameLevel level = GameLevels.Instance.GetLevel(log.levelName);
            // Logs of levels not in GameLevels are not counted.
            if (level != null)
                levelsPlayed[level.settings.contentType] = GetLevelsPlayed(level.settings.contentType) + 1;
            return true;
        }

        public override bool OnPlayerDataProcessTrial(Player player, ProtoMiniLogTrial trial, ProtoMiniLog log)
        {
            // Correct answers are counted per target over all levels; GetContentKnowledge matches
            // them against level content.
            if (trial.correct && trial.target != null)
                CountUp(correctAnswers, trial.target);
            return true;
        }

        public override void OnPlayerDataProcessEnd(Player player)
        {
            foreach (DimensionTrigger trigger in triggers)
            {
                // Triggers already on are skipped, so each one queues its levels and runs its
                // listeners only once.
                if (player.progress.CheckAdaptationTriggers(new[] { trigger.triggerID }))
                    continue;
                // A negative limit turns that test off; either test alone is enough.
                if ((trigger.knowledgeLimit >= 0f && GetContentKnowledge(player, trigger.contentType) >= trigger.knowledgeLimit)
                    || (trigger.levelCount >= 0 && GetLevelsPlayed(trigger.contentType) >= trigger.levelCount))
                {
                    Debug.Log("Dimension trigger " + trigger.triggerID + " reached");
                    player.progress.AddRangeToList(ProgressID.adaptationTriggers, new[] { trigger.triggerID });
                    if (trigger.precedingLevels != null)
                        player.progress.AddRangeToList(ProgressID.levelQueue, trigger.precedingLevels);
                    trigger.Enabled();
                }
            }
        }

        /// <summary>
        /// The share of the items of this content type, over all levels, that the player has answered right as many
        /// times as the knowledge limit asks.
        /// </summary>
        public float GetContentKnowledge(Player player, ContentType type)
        {
            // A player's setting may change the number of right answers that count as known; the
            // default is 4.
            float knowledgeLimit = player.progress.GetSetting(ProgressID.adaptationItemKnowledgeLimit, 4f);
            HashSet<string> items = new HashSet<string>();
            List<GameLevel> levels = new List<GameLevel>();
            GameLevels.Instance.GetLevelList(levels);
            foreach (GameLevel level in levels)
            {
                if (level.settings.contentType == type)
                    items.UnionWith(level.content);
            }
            int known = 0;
            foreach (string item in items)
            {
                int count;
                if (correctAnswers.TryGetValue(item, out count) && count >= knowledgeLimit)
                    known++;
            }
            // Example: 10 items, 4 of them right 4 times or more, gives 0.4; no items gives 0.
            return items.Count > 0 ? (float)known / items.Count : 0f;
        }
    }

    /// <summary>
    /// Turns on when the player knows the given share of a content type's items, or has played the given number of
    /// its levels (-1: not used); it then queues its preceding levels and runs its listeners once.
    /// </summary>
    public class DimensionTrigger
    {
        public readonly string triggerID;
        public readonly ContentType contentType;
        public readonly float knowledgeLimit;
        public readonly int levelCount;
        public readonly string[] precedingLevels;

        private event DefaultDelegate triggerEnabled;

        /// <summary>
        /// levelCount defaults to -1, so only the knowledge limit turns it on.
        /// </summary>
        public DimensionTrigger(string triggerID, ContentType contentType, float knowledgeLimit, int levelCount = -1, string[] precedingLevels = null)
        {
            this.triggerID = triggerID;
            this.contentType = contentType;
            this.knowledgeLimit = knowledgeLimit;
            this.levelCount = levelCount;
            this.precedingLevels = precedingLevels;
        }

        public void AddTriggerEnabledListener(DefaultDelegate listener)
        {
            triggerEnabled += listener;
        }

        /// <summary>
        /// Called by DimensionSettings when the trigger is first reached.
        /// </summary>
        internal void Enabled()
        {
            if (triggerEnabled != null)
                triggerEnabled();
        }
    }

    /// <summary>
    /// Lets the player play at most levelLimit levels of a content type until all the named triggers are on.
    /// </summary>
    public class DimensionLimit
    {
        public readonly ContentType contentType;
        public readonly int levelLimit;
        public readonly string[] triggerIDs;

        public DimensionLimit(ContentType contentType, int levelLimit, params string[] triggerIDs)
        {
            this.contentType = contentType;
            this.levelLimit = levelLimit;
            this.triggerIDs = triggerIDs;
        }
    }
}
