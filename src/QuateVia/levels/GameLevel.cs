/*
 * A level's data as read from the levels list JSON. FullName joins the stream name and the level
 * name, and DeepCopy clones a level through a JSON round trip using GameLevels' options.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using QuateVia.adaptation;

namespace QuateVia.levels
{
    /// <summary>
    /// A level of a stream: its name, its content (the items it is played with) and its settings.
    /// </summary>
    public class GameLevel
    {
        public string name;
        public List<string> content = new List<string>();
        public float levelProbabilityMultiplier = 1f;
        public LevelSettings settings = new LevelSettings();

        /// <summary>
        /// Not serialized: GameLevels sets it on load, and DeepCopy copies it by hand.
        /// </summary>
        [JsonIgnore]
        public string StreamName { get; internal set; }

        [JsonIgnore]
        public string FullName
        {
            // Stream Letters and level L1 give Letters:L1. A null stream name gives just :L1.
            get { return StreamName + ":" + name; }
        }

        [JsonIgnore]
        public AdaptationSettings adaptationSettings
        {
            get { return settings.adaptationSettings; }
        }

        public GameLevel DeepCopy()
        {
            // Members marked JsonIgnore are lost in the round trip, so StreamName is restored
            // afterwards.
            GameLevel copy = JsonSerializer.Deserialize<GameLevel>(JsonSerializer.Serialize(this, GameLevels.jsonOptions), GameLevels.jsonOptions);
            copy.StreamName = StreamName;
            return copy;
        }

        public override string ToString()
        {
            return FullName;
        }
    }
}
