/*
 * Keeps one player's tallies of level attempts and passes, keyed by level name, and turns them
 * into pass checks, stream progress, star ratings and a passed share. Entries are created lazily
 * by GetPlayedLevel when results arrive through AddTimes or LevelPlayed. The name-based getters
 * return zero, false or null for names never recorded. Pass rules come from each GameLevel's pass
 * settings, so the GameLevel overloads can give different answers from the plain name checks.
 * Serialize and Deserialize convert the whole dictionary to and from ProtoPlayedLevels, and only
 * AddTimes raises changedListener.
 */
using System.Collections.Generic;
using QuateVia.player;
using QuateVia.Protobuf.Player;
using QuateVia.user;
using QuateVia.levels;
using QuateVia.adaptation;

namespace QuateVia.Analysis
{

    public class PlayedLevels
    {

        /// <summary>
        /// Identifies the player within the current user; GetPlayer looks the player up with this
        /// value.
        /// </summary>
        private long playerID;
        public long PlayerID { get { return playerID; } set { playerID = value; } }

        /// <summary>
        /// Keyed by level name; each PlayedLevel also carries its own levelName, which Serialize
        /// and Deserialize use as the key.
        /// </summary>
        private Dictionary<string, PlayedLevel> levels = new Dictionary<string, PlayedLevel>();
        /// <summary>
        /// Raised by AddTimes only; LevelPlayed and Deserialize change data without raising it.
        /// </summary>
        public event DefaultDelegate changedListener;


        public PlayedLevels()
        {
        }

        public PlayedLevels(long id)
        {
            playerID = id;
        }

        /// <summary>
        /// Creates and stores an empty entry on first use, so writers never hit a missing key;
        /// readers check ContainsKey instead, so lookups don't add entries.
        /// </summary>
        private PlayedLevel GetPlayedLevel(string name)
        {
            if (!levels.ContainsKey(name))
                levels[name] = new PlayedLevel(name);
            return levels[name];
        }

        // Adds new results for a level, accumulating data as it comes in
        public void AddTimes(string name, int timesfinished, int timespassed)
        {
            if (Game.IsDebugBuild)
                UnityEngine.Debug.Log("Level " + name + " finished, " + timespassed + " / " + timesfinished);
            // The listener below is raised whether or not this step recorded anything.
            AddTimesInternal(name, timesfinished, timespassed);
            
            if (changedListener != null)
                changedListener.Invoke();
        }


        private void AddTimesInternal(string name, int timesfinished, int timespassed)
        {
            if (string.IsNullOrEmpty(name))
            {
                UnityEngine.Debug.LogWarning("Empty name");
                return;
            }

            // A call is skipped only when neither count is positive; e.g. (0, 0) logs a warning
            // and changes nothing, while (2, 0) records two tries.
            if (timesfinished <= 0 && timespassed <= 0)
            {
                UnityEngine.Debug.LogWarning("Nothing to add");
                return;
            }

            var lvl = GetPlayedLevel(name);
            // Counts add to those from earlier calls rather than replacing them.
            lvl.timesTried += (short)timesfinished;
            lvl.timesPassedOrSkipped += (short)timespassed;
        }

        /// <summary>
        /// Sums tries across every recorded level; 0 when nothing is recorded.
        /// </summary>
        public virtual int GetTimesTriedAllLevels()
        {

            int sum = 0;
            foreach (var lvl in levels.Values)
            {
                sum += lvl.timesTried;
            }

            return sum;
        }

        public virtual int GetTimesTried(string name)
        {
            if (levels.ContainsKey(name))
                return levels[name].timesTried;
            return 0;
        }


        /// <summary>
        /// Total passes or skips across all levels, as opposed to the per-name overload below.
        /// </summary>
        public virtual int GetTimesPassed()
        {
            int sum = 0;
            foreach (var lvl in levels.Values)
            {
                sum += lvl.timesPassedOrSkipped;
            }

            return sum;
        }

        public virtual int GetTimesPassed(string name)
        {
            if (levels.ContainsKey(name))
                return levels[name].timesPassedOrSkipped;
            return 0;
        }

        /// <summary>
        /// Levels set to NeverPass report zero passes even when passes were recorded under their
        /// name.
        /// </summary>
        public int GetTimesPassed(GameLevel level)
        {
            if (level == null || string.IsNullOrEmpty(level.FullName))
                return 0;

            if (level.settings.passSettings.levelPassType == LevelPassType.NeverPass)
                return 0;

            return GetTimesPassed(level.FullName);
        }




        // Called after a single level is played
        public void LevelPlayed(string levelName, short correctAnswersInLevel, short wrongAnswersInLevel, long levelTimeStamp)
        {
            if (Game.IsDebugBuild)
                UnityEngine.Debug.Log(string.Format("Level {0}, result {1} / {2}, timestamp {3}", levelName, correctAnswersInLevel, (correctAnswersInLevel + wrongAnswersInLevel), levelTimeStamp));
            // Hands the result to the level's entry, creating the entry on the level's first play.
            GetPlayedLevel(levelName).LevelPlayed(correctAnswersInLevel, wrongAnswersInLevel, levelTimeStamp);
        }

        /// <summary>
        /// True when no level has an entry, e.g. on a fresh instance or after deserializing null
        /// data.
        /// </summary>
        public bool IsEmpty()
        {
            return levels == null || !(levels.Count > 0); ;
        }

        public bool IsPassed(string levelName)
        {
            if (string.IsNullOrEmpty(levelName))
                return false;

            return GetTimesPassed(levelName) > 0;
        }

        /// <summary>
        /// True only if every level in the stream passes; an empty stream counts as passed.
        /// </summary>
        public bool IsStreamPassed(GameLevelStream stream)
        {
            for (int i = 0; i < stream.streamLevels.Count; ++i)
            {
                var level = stream.streamLevels[i];
                if (!IsPassed(level))
                    return false;
            }
            return true;
        }

        public bool IsPassed(GameLevel level)
        {
            if (level == null || level.settings == null || string.IsNullOrEmpty(level.FullName))
                return false;

            // If this level has never pass -setting, never pass it
            if (level.settings.passSettings.levelPassType == LevelPassType.NeverPass)
                return false;

            // For Always levels one attempt is enough; with no attempts the code falls through to
            // the normal pass count below.
            if (level.settings.passSettings.levelPassType == LevelPassType.Always)
            {
                // If this level is a practice level, pass always when there has been at least one attempt for this level
                if (GetTimesTried(level.FullName) > 0)
                    return true;
            }

            return GetTimesPassed(level.FullName) > 0;
        }


        public Player GetPlayer()
        {
            return UserHandler.Instance.CurrentUser.GetPlayer(playerID);
        }

        public List<ProtoPlayedLevelResult> GetLevelResults(string levelName)
        {
            if (levels.ContainsKey(levelName))
                return levels[levelName].LevelResults;
            return null;
        }

        public ProtoPlayedLevelResult GetBestResult(string levelName, bool includeZeroPercentage = false)
        {
            if (levels.ContainsKey(levelName))
                return levels[levelName].GetBestResult(includeZeroPercentage);
            return null;
        }


        // PROTO data tools

        public ProtoPlayedLevels Serialize()
        {
            ProtoPlayedLevels proto = new ProtoPlayedLevels();
            proto.levels = new Dictionary<string, ProtoPlayedLevel>();

            // Add each of the level data in proto-form to the list
            foreach (var lvl in levels.Values)
            {
                // Keyed by the entry's own levelName, which matches how Deserialize rebuilds the
                // keys.
                proto.levels[lvl.levelName] = lvl.ProtoData;
            }

            return proto;
        }

        /// <summary>
        /// Merges into the existing dictionary: names present in the data replace their entries,
        /// and all other entries remain.
        /// </summary>
        public void Deserialize(ProtoPlayedLevels protoData)
        {
            // Create the list for holding played data
            if (levels == null)
                levels = new Dictionary<string, PlayedLevel>();

            // Create a played level instance for each of the given data items
            if (protoData != null && protoData.levels != null)
            {
                foreach (var lvl in protoData.levels.Values)
                {
                    // The key comes from each item's levelName, not from the incoming dictionary's
                    // key.
                    levels[lvl.levelName] = new PlayedLevel(lvl);
                }
            }
        }

        /// <summary>
        /// Returns the index of the first unpassed level; e.g. with three levels and the first two
        /// passed it returns 2. It returns Count when all levels pass, so callers must check the
        /// index before using it.
        /// </summary>
        public int NextLevelIndex(GameLevelStream stream)
        {
            for (int i = 0; i < stream.streamLevels.Count; ++i)
            {
                var level = stream.streamLevels[i];
                if (!IsPassed(level))
                    return i;
            }

            // All levels passed
            return stream.streamLevels.Count;
        }

        /// <summary>
        /// Takes the passed flag from IsPassed; the other overload lets callers supply their own.
        /// </summary>
        public LevelStars GetLevelStars(GameLevel level, ProtoPlayedLevelResult bestResult = null)
        {
            return GetLevelStars(level, IsPassed(level), bestResult);
        }

        public LevelStars GetLevelStars(GameLevel level, bool passed, ProtoPlayedLevelResult bestResult = null)
        {
            var stars = new LevelStars();

            // Other intentions leave maxStars at the LevelStars default.
            if (level.settings.analysisSettings.levelIntention == LevelIntention.NONE)
                stars.maxStars = 3;
            else if (level.settings.analysisSettings.levelIntention == LevelIntention.ASSESSMENT_LEVEL)
                stars.maxStars = 1;

            // AfterTries and NeverPass levels earn at least one star without passing; for any
            // other unpassed level, stars is left unset here.
            if (passed || level.settings.passSettings.levelPassType == LevelPassType.AfterTries || level.settings.passSettings.levelPassType == LevelPassType.NeverPass)
            {
                stars.stars = 1;
                if (stars.maxStars == 3)
                {
                    // Looks up the stored best result when none is given; without a result that
                    // has correct answers, the level stays at one star.
                    if (bestResult == null)
                        bestResult = GetBestResult(level.FullName);
                    if (bestResult != null && bestResult.correct > 0)
                    {
                        if (bestResult.wrong <= 0)
                        {
                            stars.stars = 3;
                        }
                        else
                        {
                            int total = bestResult.correct + bestResult.wrong;
                            // The threshold is 85% of all answers, rounded to an int. E.g. 20
                            // answers give 17, so 17 correct with 3 wrong earns two stars, while
                            // 16 correct with 4 wrong stays at one.
                            int partlyFullPoints = UnityEngine.Mathf.RoundToInt(total * 0.85f);
                            // For small totals, rounding lifts the threshold to the total itself.
                            // E.g. 3 answers give 2.55, which rounds to 3, so any mistake would
                            // fail the correct-count test; here, at most one wrong answer earns
                            // two stars instead.
                            if (partlyFullPoints >= total)
                            {
                                if (bestResult.wrong <= 1)
                                {
                                    stars.stars = 2;
                                }
                            }
                            else if (bestResult.correct >= partlyFullPoints)
                            {
                                stars.stars = 2;
                            }
                        }
                    }
                }
            }
            return stars;
        }

        /// <summary>
        /// Share of active levels passed, from 0 to 1; e.g. 4 active levels with 3 passed give
        /// 0.75. Levels with null settings or marked inactive count toward neither figure.
        /// </summary>
        public float GetPassedPercentage(GameLevels levels)
        {
            var levelList = new List<GameLevel>();
            levels.GetLevelList(levelList);
            int levelCount = 0;
            int passedCount = 0;

            for (int i = 0; i < levelList.Count; ++i)
            {
                var level = levelList[i];
                if (level.settings == null || level.settings.inactive)
                    continue;
                levelCount++;
                if (IsPassed(level))
                    passedCount++;
            }

            // Returns 0 instead of dividing when there are no active levels.
            return levelCount > 0 ? (float)passedCount / levelCount : 0f;
        }
    }

}
