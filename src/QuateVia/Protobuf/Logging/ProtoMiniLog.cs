using System.Collections.Generic;
using ProtoBuf;

namespace QuateVia.Protobuf.Logging
{
    /// <summary>
    /// The short log of one played level: its name, when it was played and how each trial went.
    /// </summary>
    [ProtoContract]
    public class ProtoMiniLog
    {
        /// <summary>
        /// The ProtoMember numbers are the field tags on the wire; changing one breaks reading logs
        /// written before.
        /// </summary>
        [ProtoMember(1)]
        public string levelName;

        [ProtoMember(2)]
        public long startDate;

        [ProtoMember(3)]
        public long endDate;

        /// <summary>
        /// Starts empty, so a log read without trials still counts zero correct.
        /// </summary>
        [ProtoMember(4)]
        public List<ProtoMiniLogTrial> trials = new List<ProtoMiniLogTrial>();

        public int GetCorrectTrialCount()
        {
            int count = 0;
            foreach (ProtoMiniLogTrial trial in trials)
            {
                if (trial.correct)
                    count++;
            }
            return count;
        }

        /// <summary>
        /// The level's length in minutes.
        /// </summary>
        public float GetLevelTime()
        {
            // Dates are in milliseconds: 90000 between start and end gives 1.5 minutes.
            return (endDate - startDate) / 60000f;
        }
    }

    [ProtoContract]
    public class ProtoMiniLogTrial
    {
        /// <summary>
        /// The item the player was asked for.
        /// </summary>
        [ProtoMember(1)]
        public string target;

        /// <summary>
        /// The item the player first answered.
        /// </summary>
        [ProtoMember(2)]
        public string answer;

        /// <summary>
        /// Right at the first try.
        /// </summary>
        [ProtoMember(3)]
        public bool correct;

        [ProtoMember(4)]
        public int reactionTimeMs;
    }
}
