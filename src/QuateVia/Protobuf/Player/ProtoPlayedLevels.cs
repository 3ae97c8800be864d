/*
 * Protobuf contracts for played levels: for each level, the tries, passes or skips, and each
 * result as correct and wrong counts with a time stamp.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace QuateVia.Protobuf.Player
{
    [ProtoContract]
    public class ProtoPlayedLevels
    {
        /// <summary>
        /// Has no initialiser, so a new instance holds null here, unlike results.
        /// </summary>
        [ProtoMember(1)]
        public Dictionary<string, ProtoPlayedLevel> levels;
    }

    [ProtoContract]
    public class ProtoPlayedLevel
    {
        [ProtoMember(1)]
        public string levelName;

        [ProtoMember(2)]
        public int timesTried;

        [ProtoMember(3)]
        public int timesPassedOrSkipped;

        [ProtoMember(4)]
        public List<ProtoPlayedLevelResult> results = new List<ProtoPlayedLevelResult>();
    }

    [ProtoContract]
    public class ProtoPlayedLevelResult
    {
        [ProtoMember(1)]
        public int correct;

        [ProtoMember(2)]
        public int wrong;

        [ProtoMember(3)]
        public long timeStamp;

        public override string ToString()
        {
            // Correct over total, e.g. 3 correct and 1 wrong gives "3/4".
            return correct + "/" + (correct + wrong);
        }
    }
}
