using System.Collections.Generic;
using System.Text.Json;
using QuateVia.files;

namespace QuateVia.player.stats
{
    /// <summary>
    /// A summary of the player's progress for the player's info: the alerts raised, the statistics and the graphs'
    /// points that processing the player's data gives, kept as JSON in the player's folder.
    /// </summary>
    public class ProgressOverview : ChangeablePlayerData
    {
        private const string FileName = "overview.json";

        /// <summary>
        /// The data are public fields, which System.Text.Json skips unless IncludeFields is set.
        /// </summary>
        private static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions { IncludeFields = true };

        public List<string> alerts = new List<string>();
        public Dictionary<string, float> stats = new Dictionary<string, float>();
        public Dictionary<string, List<float>> graphs = new Dictionary<string, List<float>>();

        public void SetAlerts(IList<string> newAlerts)
        {
            // A copy, so later changes to the player's alert list don't reach the overview.
            alerts = new List<string>(newAlerts);
            Changed(DataChangeImportance.DoesNotTriggerSaveToServer);
        }

        public override byte[] Serialize()
        {
            return JsonSerializer.SerializeToUtf8Bytes(this, jsonOptions);
        }

        public override void SaveToDisk(byte[] data)
        {
            DataStorage.Instance.WritePlayerFile(PlayerID, FileName, data);
        }

        public static ProgressOverview Load(long playerID, bool createIfMissing)
        {
            byte[] data = DataStorage.Instance.ReadPlayerFile(playerID, FileName);
            // A missing file gives a new overview only when createIfMissing is set, else null.
            // PlayerID comes from the argument, not the file.
            ProgressOverview overview = data != null ? JsonSerializer.Deserialize<ProgressOverview>(data, jsonOptions) : createIfMissing ? new ProgressOverview() : null;
            if (overview != null)
                overview.PlayerID = playerID;
            return overview;
        }
    }
}
