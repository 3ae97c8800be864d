/*
 * Holds the players found on this device and the player groups list, and hands out new player IDs.
 * LoadLocal builds the user from the numerically named folders under the players folder, sorted by
 * ID.
 */
using System.Collections.Generic;
using System.IO;
using QuateVia.files;
using QuateVia.player;

namespace QuateVia.user
{
    /// <summary>
    /// The user of this device and the players it has.
    /// </summary>
    public class User
    {
        private readonly List<Player> players = new List<Player>();
        private readonly List<PlayerGroup> playerGroups = new List<PlayerGroup>();

        public IList<Player> Players
        {
            get { return players; }
        }

        /// <summary>
        /// The user's player groups, as the game server has answered them in this run.
        /// </summary>
        public List<PlayerGroup> GetAllPlayerGroups()
        {
            // Returns the list itself, so callers see and share any changes to it.
            return playerGroups;
        }

        public Player GetPlayer(long id)
        {
            return players.Find(p => p.playerID == id);
        }

        public Player CreatePlayer(string name)
        {
            // The new ID is one above the highest in use, starting at 1: IDs 1, 4 and 2 give 5,
            // and no players give 1.
            long id = 1;
            foreach (Player p in players)
            {
                if (p.playerID >= id)
                    id = p.playerID + 1;
            }
            Player player = Player.Create(id, name);
            players.Add(player);
            return player;
        }

        public static User LoadLocal()
        {
            User user = new User();
            if (Directory.Exists(DataStorage.Instance.PlayersFolder))
            {
                foreach (string folder in Directory.GetDirectories(DataStorage.Instance.PlayersFolder))
                {
                    long id;
                    // Folders whose names are not numbers, or whose player fails to load, are
                    // skipped.
                    Player player = long.TryParse(Path.GetFileName(folder), out id) ? Player.Load(id) : null;
                    if (player != null)
                        user.players.Add(player);
                }
            }
            user.players.Sort((a, b) => a.playerID.CompareTo(b.playerID));
            return user;
        }
    }
}
