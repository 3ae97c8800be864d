/*
 * Tracks a player's record for one level, either built fresh by name or loaded from a
 * ProtoPlayedLevel, and written back through ProtoData; LevelPlayed appends results and
 * GetBestResult scans them.
 */
using System.Collections.Generic;
using QuateVia.Protobuf.Player;

namespace QuateVia.Analysis
{
    /// <summary>
    /// What a player has done in one level: times tried and passed, and the result of each play.
    /// </summary>
    public class PlayedLevel
    {
        public readonly string levelName;
        public short timesTried;
        public short timesPassedOrSkipped;

        private readonly List<ProtoPlayedLevelResult> results;

        public PlayedLevel(string name)
        {
            levelName = name;
            results = new List<ProtoPlayedLevelResult>();
        }

        public PlayedLevel(ProtoPlayedLevel proto)
        {
            levelName = proto.levelName;
            timesTried = (short)proto.timesTried;
            timesPassedOrSkipped = (short)proto.timesPassedOrSkipped;
            // A proto without results gets an empty list, so LevelPlayed and GetBestResult need no
            // null checks.
            results = proto.results ?? new List<ProtoPlayedLevelResult>();
        }

        public List<ProtoPlayedLevelResult> LevelResults
        {
            get { return results; }
        }

        public ProtoPlayedLevel ProtoData
        {
            get
            {
                // The proto shares this object's results list rather than a copy, so results added
                // later appear in it too.
                return new ProtoPlayedLevel
                {
                    levelName = levelName,
                    timesTried = timesTried,
                    timesPassedOrSkipped = timesPassedOrSkipped,
                    results = results
                };
            }
        }

        /// <summary>
        /// Only appends a result; timesTried and timesPassedOrSkipped are left for callers to
        /// update.
        /// </summary>
        public void LevelPlayed(short correct, short wrong, long timeStamp)
        {
            results.Add(new ProtoPlayedLevelResult { correct = correct, wrong = wrong, timeStamp = timeStamp });
        }

        /// <summary>
        /// The result with the highest share of correct answers, the more correct answers first among equals.
        /// </summary>
        public ProtoPlayedLevelResult GetBestResult(bool includeZeroPercentage)
        {
            ProtoPlayedLevelResult best = null;
            // Starting below any real share makes the first result considered win. Null comes back
            // for an empty list or when every result is skipped.
            float bestShare = -1f;
            foreach (ProtoPlayedLevelResult result in results)
            {
                int total = result.correct + result.wrong;
                float share = total > 0 ? (float)result.correct / total : 0f;
                if (share <= 0f && !includeZeroPercentage)
                    continue;
                // best is already set whenever shares tie, since bestShare leaves -1 only after a
                // pick. Example: 3/4 and 6/8 both give 0.75, and 6/8 wins.
                if (share > bestShare || (share == bestShare && result.correct > best.correct))
                {
                    best = result;
                    bestShare = share;
                }
            }
            return best;
        }
    }
}
