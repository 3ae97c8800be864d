using System.Collections.Generic;
using QuateVia.ingame;
using QuateVia.levels;

namespace QuateVia.adaptation
{
    /// <summary>
    /// Makes a level's trials from its content and adapts them to the player's answers.
    /// </summary>
    public abstract class AdaptationBase
    {
        public GameLevel level;

        public Trial activeTrial { get; private set; }

        public LevelSettings levelSettings
        {
            get { return level.settings; }
        }

        /// <summary>
        /// The next trial, kept as the active one; null when the level has no more.
        /// </summary>
        public Trial GetNextTrial()
        {
            // Kept so TrialFinished can read the trial just played, such as its practice flag.
            activeTrial = GetNextTrialInternal();
            return activeTrial;
        }

        public abstract Trial GetNextTrialInternal();

        public abstract void SetContent(IList<string> content);

        public abstract void SetupAdaptation();

        public abstract int GetTrialsLeft(bool includePracticeTrials = true);

        public abstract void TrialFinished(TrialResult trialResult, int answerClickedTimes);

        /// <summary>
        /// Passed once every trial has been played.
        /// </summary>
        public virtual bool IsLevelPassed()
        {
            // Practice trials are not counted; a level with none left passes.
            return GetTrialsLeft(false) <= 0;
        }

        /// <summary>
        /// An item for each named entry of the content, showing its name.
        /// </summary>
        protected IList<TrialItem> ParseItemList(IList<string> content)
        {
            List<TrialItem> items = new List<TrialItem>();
            foreach (string name in content)
            {
                // Null and empty names are skipped; each name serves as both the item's name and
                // its text, with no image.
                if (!string.IsNullOrEmpty(name))
                    items.Add(new TrialItem(name, name, null));
            }
            return items;
        }
    }
}
