/*
 * Keeps a player's mini logs in a list and saves them as one protobuf-serialized list in the
 * player's minilogs.bin. AddMiniLog appends a log and then calls Changed; Serialize and SaveToDisk
 * are the two steps the saver runs to write it. Load rebuilds the object for a player id.
 */
using System.Collections.Generic;
using System.IO;
using QuateVia.files;
using QuateVia.Protobuf.Logging;

namespace QuateVia.player
{
    /// <summary>
    /// The mini logs of the levels a player has played, oldest first, saved in protobuf.
    /// </summary>
    public class PlayerMiniLogs : ChangeablePlayerData
    {
        private const string FileName = "minilogs.bin";

        public List<ProtoMiniLog> miniLogs = new List<ProtoMiniLog>();

        public void AddMiniLog(ProtoMiniLog log)
        {
            miniLogs.Add(log);
            Changed();
        }

        public override byte[] Serialize()
        {
            MemoryStream stream = new MemoryStream();
            // The whole list is written each time, so every save rewrites all logs, not just new
            // ones.
            ProtoBuf.Serializer.Serialize(stream, miniLogs);
            return stream.ToArray();
        }

        public override void SaveToDisk(byte[] data)
        {
            DataStorage.Instance.WritePlayerFile(PlayerID, FileName, data);
        }

        public static PlayerMiniLogs Load(long playerID)
        {
            PlayerMiniLogs logs = new PlayerMiniLogs { PlayerID = playerID };
            byte[] data = DataStorage.Instance.ReadPlayerFile(playerID, FileName);
            // With no file the list stays empty, so a new player starts with no logs.
            if (data != null)
                logs.miniLogs = ProtoBuf.Serializer.Deserialize<List<ProtoMiniLog>>(new MemoryStream(data));
            return logs;
        }
    }
}
