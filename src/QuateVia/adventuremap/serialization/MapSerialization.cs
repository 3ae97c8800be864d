/*
 * Each list goes out as an Int32 count and then its items, with -1 standing for null, so a reader
 * gets back null or an empty list just as written. Readers must be called in the order the writers
 * were, since nothing marks where a list starts or what it holds.
 */
using System.Collections.Generic;
using System.IO;

namespace QuateVia.adventuremap.serialization
{
    /// <summary>
    /// Writes and reads lists as a count followed by the items.
    /// </summary>
    public static class MapSerialization
    {
        public static void WriteIntList(BinaryWriter writer, List<int> list)
        {
            // -1 for null and 0 for an empty list, so the two read back differently.
            writer.Write(list == null ? -1 : list.Count);
            if (list != null)
                list.ForEach(writer.Write);
        }

        public static void WriteStringList(BinaryWriter writer, List<string> list)
        {
            writer.Write(list == null ? -1 : list.Count);
            if (list != null)
                list.ForEach(writer.Write);
        }

        public static void WriteBoolList(BinaryWriter writer, List<bool> list)
        {
            writer.Write(list == null ? -1 : list.Count);
            if (list != null)
                list.ForEach(writer.Write);
        }

        public static void WriteBytesOrNull(BinaryWriter writer, byte[] bytes)
        {
            writer.Write(bytes == null ? -1 : bytes.Length);
            if (bytes != null)
                writer.Write(bytes);
        }

        public static List<int> ReadIntList(BinaryReader reader)
        {
            int count = reader.ReadInt32();
            // A negative count gives null and skips the loop; e.g. -1 returns null, 0 an empty
            // list.
            List<int> list = count < 0 ? null : new List<int>(count);
            for (int i = 0; i < count; i++)
                list.Add(reader.ReadInt32());
            return list;
        }

        public static List<string> ReadStringList(BinaryReader reader)
        {
            int count = reader.ReadInt32();
            List<string> list = count < 0 ? null : new List<string>(count);
            // ReadString takes the length-prefixed form that BinaryWriter.Write(string) puts out.
            for (int i = 0; i < count; i++)
                list.Add(reader.ReadString());
            return list;
        }

        public static List<bool> ReadBoolList(BinaryReader reader)
        {
            int count = reader.ReadInt32();
            List<bool> list = count < 0 ? null : new List<bool>(count);
            for (int i = 0; i < count; i++)
                list.Add(reader.ReadBoolean());
            return list;
        }

        public static byte[] ReadBytesOrNull(BinaryReader reader)
        {
            int count = reader.ReadInt32();
            // ReadBytes returns fewer bytes than the count if the stream ends first.
            return count < 0 ? null : reader.ReadBytes(count);
        }
    }
}
