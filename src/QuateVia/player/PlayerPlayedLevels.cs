/*
 * Wraps a player's PlayedLevels for saving: the constructor forwards the levels' changedListener
 * to Changed, Serialize turns the levels into a ProtoPlayedLevels message and then protobuf bytes,
 * and SaveToDisk writes those to playedlevels.bin. The constructor is private, so Load is the only
 * way to get one.
 */
using System.IO;
using QuateVia.Analysis;
using QuateVia.files;
using QuateVia.Protobuf.Player;

namespace QuateVia.player
{
    /// <summary>
    /// Saves a player's played levels, in protobuf, whenever they change.
    /// </summary>
    public class PlayerPlayedLevels : ChangeablePlayerData
    {
        private const string FileName = "playedlevels.bin";

        public PlayedLevels Levels { get; private set; }

        private PlayerPlayedLevels(long playerID)
        {
            PlayerID = playerID;
            Levels = new PlayedLevels(playerID);
            // The hook is added before Load deserializes, so it is in place for any change made
            // during loading.
            Levels.changedListener += () => Changed();
        }

        public override byte[] Serialize()
        {
            MemoryStream stream = new MemoryStream();
            ProtoBuf.Serializer.Serialize(stream, Levels.Serialize());
            return stream.ToArray();
        }

        public override void SaveToDisk(byte[] data)
        {
            DataStorage.Instance.WritePlayerFile(PlayerID, FileName, data);
        }

        public static PlayerPlayedLevels Load(long playerID)
        {
            PlayerPlayedLevels played = new PlayerPlayedLevels(playerID);
            byte[] data = DataStorage.Instance.ReadPlayerFile(playerID, FileName);
            // Without a file the levels stay as newly constructed for this player id.
            if (data != null)
                played.Levels.Deserialize(ProtoBuf.Serializer.Deserialize<ProtoPlayedLevels>(new MemoryStream(data)));
            return played;
        }
    }
}
