using System.Text;
using QuateVia.Analysis;
using QuateVia.files;
using QuateVia.player.alerts;
using QuateVia.player.stats;

namespace QuateVia.player
{
    /// <summary>
    /// A local player and the data kept for it: progress, played levels, mini logs and the progress overview.
    /// </summary>
    public class Player
    {
        private const string NameFileName = "name.txt";

        public long playerID;
        public string playerName;
        public PlayerProgress progress;
        public PlayedLevels playedLevels;
        public ProgressOverview progressOverview;

        public PlayerMiniLogs MiniLogs { get; private set; }

        public PlayerAlerts Alerts { get; private set; }

        /// <summary>
        /// True once data that is to be sent to the server has changed.
        /// </summary>
        public bool HasUnsyncedChanges { get; private set; }

        private Player(long id, string name)
        {
            playerID = id;
            playerName = name;
            Alerts = new PlayerAlerts();
            progress = PlayerProgress.Load(id);
            // Every data part reports its changes to DataChanged, which decides whether the player
            // needs syncing.
            progress.ProgressChangeEvent += DataChanged;
            PlayerPlayedLevels played = PlayerPlayedLevels.Load(id);
            played.ProgressChangeEvent += DataChanged;
            playedLevels = played.Levels;
            MiniLogs = PlayerMiniLogs.Load(id);
            MiniLogs.ProgressChangeEvent += DataChanged;
            // With false, no overview is created when none is saved, so progressOverview may stay
            // null.
            LoadLocalProgressOverview(false);
        }

        private void DataChanged(DataChangeImportance importance)
        {
            // Once set, HasUnsyncedChanges stays true; nothing here sets it back.
            if (importance != DataChangeImportance.DoesNotTriggerSaveToServer)
                HasUnsyncedChanges = true;
        }

        public void LoadLocalProgressOverview(bool createIfMissing)
        {
            progressOverview = ProgressOverview.Load(playerID, createIfMissing);
            if (progressOverview != null)
                progressOverview.ProgressChangeEvent += DataChanged;
        }

        /// <summary>
        /// Reads a player saved in the data folder.
        /// </summary>
        public static Player Load(long id)
        {
            byte[] name = DataStorage.Instance.ReadPlayerFile(id, NameFileName);
            // A player exists only when its name file can be read; otherwise the result is null.
            return name == null ? null : new Player(id, Encoding.UTF8.GetString(name));
        }

        /// <summary>
        /// Creates a new player and saves it, so that it is found when the game starts again.
        /// </summary>
        public static Player Create(long id, string name)
        {
            // The name is written first because Load finds a player by its name file.
            DataStorage.Instance.WritePlayerFile(id, NameFileName, Encoding.UTF8.GetBytes(name));
            return new Player(id, name);
        }
    }
}
