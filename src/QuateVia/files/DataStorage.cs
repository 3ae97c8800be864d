/*
 * Builds the game's file paths under the persistent data path: the launch configuration's data
 * folder, a players folder in it and one folder per player ID. CreateInstance must run before
 * Instance is used; it makes the data folder, and writes make a player's folder when needed.
 */
using System.IO;
using UnityEngine;

namespace QuateVia.files
{
    /// <summary>
    /// Where the game's data lives: the launch configuration's data folder under the persistent data path,
    /// with a folder for each local player.
    /// </summary>
    public class DataStorage
    {
        public static DataStorage Instance { get; private set; }

        public string DataFolder { get; private set; }

        private DataStorage(LaunchConfig config)
        {
            DataFolder = Path.Combine(Application.persistentDataPath, config.DataFolderName);
            Directory.CreateDirectory(DataFolder);
        }

        public static void CreateInstance(LaunchConfig config)
        {
            Instance = new DataStorage(config);
        }

        public string PlayersFolder
        {
            get { return Path.Combine(DataFolder, "players"); }
        }

        public string GetPlayerFile(long playerID, string fileName)
        {
            // E.g. player 42 and progress.dat give <data folder>/players/42/progress.dat.
            return Path.Combine(PlayersFolder, playerID.ToString(), fileName);
        }

        public void WritePlayerFile(long playerID, string fileName, byte[] data)
        {
            string path = GetPlayerFile(playerID, fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, data);
        }

        public byte[] ReadPlayerFile(long playerID, string fileName)
        {
            string path = GetPlayerFile(playerID, fileName);
            // A missing file reads as null rather than throwing.
            return File.Exists(path) ? File.ReadAllBytes(path) : null;
        }
    }
}
