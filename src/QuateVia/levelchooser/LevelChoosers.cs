using System.Collections.Generic;
using QuateVia.Analysis;
using QuateVia.adaptation.dimension;
using QuateVia.game;
using QuateVia.levels;
using QuateVia.levels.generic;
using QuateVia.player;

namespace QuateVia.levelchooser
{
    /// <summary>
    /// Gives the levels the player is to play next.
    /// </summary>
    public interface LevelChooser
    {
        List<GameLevel> FindNextPlayLevels(int preferredCount, IGenericModuleChooser genericModuleChooser, string[] restrictToLevels);
    }

    /// <summary>
    /// Gives the first active level, in stream order, that is allowed and not passed; a generic level is given a
    /// module, as many times over as preferred.
    /// </summary>
    public class DefaultLevelChooser : LevelChooser
    {
        private string[] restrictToLevels;

        public virtual List<GameLevel> FindNextPlayLevels(int preferredCount, IGenericModuleChooser genericModuleChooser, string[] restrictToLevels)
        {
            // Kept for IsLevelAllowed, which IsPlayable calls during this same choice.
            this.restrictToLevels = restrictToLevels;
            List<GameLevel> levelList = new List<GameLevel>();
            GameLevel nextLevel = GetNextPlayLevel(GameLevels.Instance);
            if (nextLevel == null)
                return levelList;
            levelList.Add(nextLevel);
            // Only a level without a module is repeated and given modules. A level that has a
            // module comes back alone, whatever preferredCount is.
            if (nextLevel.settings.moduleSettings.gameModule == GameModule.None)
            {
                // This starts at 1 because the level itself is already in the list. For example,
                // preferredCount 3 gives the level plus two copies.
                for (int i = 1; i < preferredCount; ++i)
                    levelList.Add(nextLevel.DeepCopy());
                genericModuleChooser.ChooseGenericModules(levelList);
            }
            return levelList;
        }

        protected virtual GameLevel GetNextPlayLevel(GameLevels levels)
        {
            GameLevel level = levels.GetFirstApplicableLevel(IsPlayable);
            // A copy, so a module chosen for it doesn't change the level held in GameLevels.
            return level != null ? level.DeepCopy() : null;
        }

        /// <summary>
        /// The first playable level of the named streams, the streams in the order given.
        /// </summary>
        protected GameLevel GetFirstPlayableLevel(GameLevels levels, params string[] streamNames)
        {
            foreach (string streamName in streamNames)
            {
                GameLevelStream stream = levels.GetStream(streamName);
                // A stream that doesn't exist is skipped, and the next named stream is tried.
                GameLevel level = stream != null ? stream.streamLevels.Find(IsPlayable) : null;
                if (level != null)
                    return level.DeepCopy();
            }
            return null;
        }

        protected bool IsPlayable(GameLevel level)
        {
            return !level.settings.inactive && IsLevelAllowed(level.FullName) && !PlayerHandler.CurrentPlayer.playedLevels.IsPassed(level);
        }

        /// <summary>
        /// A level is allowed when it is among the levels the choice is restricted to (if any), and the dimension
        /// settings allow its content.
        /// </summary>
        protected bool IsLevelAllowed(string fullName)
        {
            // A null restriction allows every level. An empty array allows none.
            if (restrictToLevels != null && System.Array.IndexOf(restrictToLevels, fullName) < 0)
                return false;
            GameLevel level = GameLevels.Instance.GetLevel(fullName);
            // Without dimension settings, every content type is allowed.
            return level != null && (GameSettings.dimensionSettings == null || GameSettings.dimensionSettings.IsContentAllowed(level.settings.contentType));
        }
    }

    /// <summary>
    /// Ekapeli-Alku: the letter stream first, then the words, the fluency and the auditory duration streams.
    /// </summary>
    public class EkapeliAlkuLevelChooser : DefaultLevelChooser
    {
        private readonly string[] streamNames;

        public EkapeliAlkuLevelChooser(string letterStream, string wordStream, string fluencyStreamName, string auditoryDurationStreamName)
        {
            streamNames = new[] { letterStream, wordStream, fluencyStreamName, auditoryDurationStreamName };
        }

        protected override GameLevel GetNextPlayLevel(GameLevels levels)
        {
            return GetFirstPlayableLevel(levels, streamNames);
        }
    }

    /// <summary>
    /// The practice stream in order; each practice level passed opens the next level of the reward stream, which is
    /// given before further practice.
    /// </summary>
    public class EkapeliMaahanmuuttajaLevelChooser : DefaultLevelChooser
    {
        private readonly string practiceStreamName;
        private readonly string rewardStreamName;

        public EkapeliMaahanmuuttajaLevelChooser(string practiceStreamName, string rewardStreamName)
        {
            this.practiceStreamName = practiceStreamName;
            this.rewardStreamName = rewardStreamName;
        }

        protected override GameLevel GetNextPlayLevel(GameLevels levels)
        {
            PlayedLevels played = PlayerHandler.CurrentPlayer.playedLevels;
            GameLevelStream practice = levels.GetStream(practiceStreamName);
            GameLevelStream rewards = levels.GetStream(rewardStreamName);
            // Example: 3 practice levels passed opens the first 3 reward levels, in stream order.
            int passedPractice = practice != null ? practice.streamLevels.FindAll(played.IsPassed).Count : 0;
            if (rewards != null)
            {
                // Reward level i is offered only after more than i practice levels have been
                // passed.
                for (int i = 0; i < rewards.streamLevels.Count && i < passedPractice; i++)
                {
                    if (IsPlayable(rewards.streamLevels[i]))
                        return rewards.streamLevels[i].DeepCopy();
                }
            }
            return GetFirstPlayableLevel(levels, practiceStreamName);
        }
    }

    /// <summary>
    /// The pre-assessment stream's levels until each has been tried, then the first playable level; when a content
    /// type with a minimum chance is allowed, its first playable level is given with that chance.
    /// </summary>
    public class GeneralDimensionLevelChooser : DefaultLevelChooser
    {
        public string preAssessmentStreamName;

        protected override GameLevel GetNextPlayLevel(GameLevels levels)
        {
            PlayedLevels played = PlayerHandler.CurrentPlayer.playedLevels;
            GameLevelStream preAssessment = preAssessmentStreamName != null ? levels.GetStream(preAssessmentStreamName) : null;
            // Any pre-assessment level that is active and has never been tried comes first, passed
            // or not.
            GameLevel level = preAssessment != null ? preAssessment.streamLevels.Find(l => !l.settings.inactive && played.GetTimesTried(l.FullName) == 0) : null;
            if (level != null)
                return level.DeepCopy();

            foreach (ContentType type in System.Enum.GetValues(typeof(ContentType)))
            {
                float chance = GameSettings.dimensionSettings.GetMinContentChance(type);
                // Each content type gets its own draw, in enum order. For example, with a chance
                // of 0.2, a type is tried about one call in five, and the first type that draws
                // and has a playable level is returned.
                if (chance > 0f && UnityEngine.Random.value < chance)
                {
                    level = levels.GetFirstApplicableLevel(l => l.settings.contentType == type && IsPlayable(l));
                    if (level != null)
                        return level.DeepCopy();
                }
            }
            return base.GetNextPlayLevel(levels);
        }
    }
}
