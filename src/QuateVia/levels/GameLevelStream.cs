/*
 * Holds one stream's ordered levels. DeepCopy makes a new list of copied levels, so changes to the
 * copy leave the loaded levels untouched.
 */
using System.Collections.Generic;

namespace QuateVia.levels
{
    /// <summary>
    /// A named, ordered list of levels.
    /// </summary>
    public class GameLevelStream
    {
        public string streamName;
        public List<GameLevel> streamLevels = new List<GameLevel>();

        public GameLevelStream DeepCopy()
        {
            GameLevelStream copy = new GameLevelStream { streamName = streamName };
            foreach (GameLevel level in streamLevels)
                copy.streamLevels.Add(level.DeepCopy());
            return copy;
        }
    }
}
