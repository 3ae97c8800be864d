using System.Collections.Generic;

namespace QuateVia.player
{
    /// <summary>
    /// How well the current player knows each item (a letter, a syllable, a word).
    /// </summary>
    public static class PlayerKnowledge
    {
        /// <summary>
        /// This is static: one table for the whole game, not one per player.
        /// </summary>
        private static readonly Dictionary<string, float> knowledge = new Dictionary<string, float>();

        public static float GetItemKnowledge(string item)
        {
            float value;
            // An item never set counts as 0.
            return knowledge.TryGetValue(item, out value) ? value : 0f;
        }

        public static void SetItemKnowledge(string item, float value)
        {
            knowledge[item] = value;
        }

        public static void Clear()
        {
            knowledge.Clear();
        }
    }
}
