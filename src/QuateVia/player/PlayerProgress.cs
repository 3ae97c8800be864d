/*
 * Holds a player's coin count and a dictionary of settings keyed by ProgressID, saved together as
 * one JSON object in progress.json. Each call that alters them calls Changed, some passing a
 * caller-given importance, and the saver later runs Serialize and SaveToDisk. Settings read from
 * disk stay as JsonElement until GetSetting first reads them with a type, which converts them and
 * stores the typed value back.
 */
using System.Collections.Generic;
using System.Text.Json;
using QuateVia.adaptation.dimension;
using QuateVia.files;

namespace QuateVia.player
{
    /// <summary>
    /// A player's coins and settings, kept as JSON in the player's folder.
    /// </summary>
    public class PlayerProgress : ChangeablePlayerData
    {
        private const string FileName = "progress.json";

        /// <summary>
        /// Saved keeps its data in public fields, which System.Text.Json skips unless IncludeFields
        /// is set.
        /// </summary>
        private static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions { IncludeFields = true };

        private int coinCount;
        private Dictionary<ProgressID, object> settings = new Dictionary<ProgressID, object>();

        private event IntDelegate _coinCountChangeListener;

        public event IntDelegate CoinCountChangeListener
        {
            add { _coinCountChangeListener = (IntDelegate)DelegateHelper.RegisterEvent(_coinCountChangeListener, value); }
            remove { _coinCountChangeListener -= value; }
        }

        public int CoinCount
        {
            get { return coinCount; }
        }

        /// <summary>
        /// Listeners get the change, not the new total: from 20 coins, ChangeCoinCount(-5) leaves
        /// 15 and passes -5.
        /// </summary>
        public void ChangeCoinCount(int amount)
        {
            coinCount += amount;
            if (_coinCountChangeListener != null)
                _coinCountChangeListener(amount);
            Changed();
        }

        public T GetSetting<T>(ProgressID id, T defaultValue)
        {
            object value;
            if (!settings.TryGetValue(id, out value))
                return defaultValue;

            // Loaded values come back as JsonElement because the dictionary's value type is
            // object; the converted value replaces it, so later reads skip conversion but must ask
            // for the same T for the cast to succeed.
            if (value is JsonElement)
            {
                value = ((JsonElement)value).Deserialize<T>(jsonOptions);
                settings[id] = value;
            }
            return (T)value;
        }

        public void SetSetting<T>(ProgressID id, T value, DataChangeImportance importance = DataChangeImportance.Normal)
        {
            settings[id] = value;
            Changed(importance);
        }

        public void RemoveSetting(ProgressID id, DataChangeImportance importance = DataChangeImportance.Normal)
        {
            if (settings.Remove(id))
                Changed(importance);
        }

        public void AddRangeToList(ProgressID id, IEnumerable<string> items)
        {
            // The list is changed in place and set again so that SetSetting calls Changed; a
            // missing setting gets its new default list stored.
            List<string> list = GetSetting(id, new List<string>());
            list.AddRange(items);
            SetSetting(id, list);
        }

        /// <summary>
        /// True when all the named dimension triggers have been reached.
        /// </summary>
        public bool CheckAdaptationTriggers(string[] triggerIDs)
        {
            // An empty triggerIDs array gives true.
            List<string> reached = GetSetting(ProgressID.adaptationTriggers, new List<string>());
            foreach (string id in triggerIDs)
            {
                if (!reached.Contains(id))
                    return false;
            }
            return true;
        }

        public void SetDimensionOn(ContentType type, bool on = true)
        {
            // Removing first and adding back only when turning off keeps each type at most once:
            // turning a type off twice leaves one entry.
            List<ContentType> off = GetSetting(ProgressID.dimensionsOff, new List<ContentType>());
            off.Remove(type);
            if (!on)
                off.Add(type);
            SetSetting(ProgressID.dimensionsOff, off);
        }

        public override byte[] Serialize()
        {
            return JsonSerializer.SerializeToUtf8Bytes(new Saved { coinCount = coinCount, settings = settings }, jsonOptions);
        }

        public override void SaveToDisk(byte[] data)
        {
            DataStorage.Instance.WritePlayerFile(PlayerID, FileName, data);
        }

        public static PlayerProgress Load(long playerID)
        {
            PlayerProgress progress = new PlayerProgress { PlayerID = playerID };
            byte[] data = DataStorage.Instance.ReadPlayerFile(playerID, FileName);
            if (data != null)
            {
                // Loaded settings are copied into the existing dictionary, so each value stays a
                // JsonElement until GetSetting reads it.
                Saved saved = JsonSerializer.Deserialize<Saved>(data, jsonOptions);
                progress.coinCount = saved.coinCount;
                foreach (KeyValuePair<ProgressID, object> setting in saved.settings)
                    progress.settings[setting.Key] = setting.Value;
            }
            return progress;
        }

        /// <summary>
        /// The JSON shape of the file: its two fields become the coinCount and settings members.
        /// </summary>
        private class Saved
        {
            public int coinCount;
            public Dictionary<ProgressID, object> settings;
        }
    }
}
