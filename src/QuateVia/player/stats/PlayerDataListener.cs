/*
 * Base for player data listeners: every hook does nothing or returns true, so a subclass overrides
 * only the steps it needs and keeps getting every log and trial until one of its overrides returns
 * false. CountUp and IsOneOf are helpers for the counting and matching that subclasses do.
 */
using QuateVia.Protobuf.Logging;

namespace QuateVia.player.stats
{
    /// <summary>
    /// A data processing listener that wants every log and trial unless it says otherwise.
    /// </summary>
    public abstract class PlayerDataListener : IProcessPlayerData
    {
        public virtual void OnPlayerDataProcessBegin(Player player)
        {
        }

        public virtual bool OnPlayerDataProcessLog(Player player, ProtoMiniLog log)
        {
            return true;
        }

        public virtual bool OnPlayerDataProcessTrial(Player player, ProtoMiniLogTrial trial, ProtoMiniLog log)
        {
            return true;
        }

        public virtual bool OnPlayerDataEndProcessLog(Player player, ProtoMiniLog log)
        {
            return true;
        }

        public virtual void OnPlayerDataProcessEnd(Player player)
        {
        }

        /// <summary>
        /// Adds one to the item's count.
        /// </summary>
        protected static void CountUp(System.Collections.Generic.Dictionary<string, int> counts, string item)
        {
            int count;
            // TryGetValue leaves count at 0 for a missing key, so the first call stores 1.
            counts.TryGetValue(item, out count);
            counts[item] = count + 1;
        }

        protected static bool IsOneOf(string item, string[] items)
        {
            if (item == null || items == null)
                return false;
            foreach (string i in items)
            {
                // Case is ignored, so "a" matches "A"; a null item or list matches nothing.
                if (string.Equals(i, item, System.StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }
    }
}
