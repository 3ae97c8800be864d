/*
 * Loads all level streams once from a JSON text asset and serves lookups over them. CreateInstance
 * parses the asset, stamps each level with its stream's name, and publishes the result as
 * Instance. That must happen before any lookup. Lookups scan streams and levels in file order and
 * return the loaded objects themselves. CopyStream and GameLevel.DeepCopy are the ways to get
 * levels that can be changed freely. The shared JSON options are used both for loading and for
 * copying.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using UnityEngine;

namespace QuateVia.levels
{
    /// <summary>
    /// The game's levels in their streams, read from the levels list (JSON) in Resources.
    /// </summary>
    public class GameLevels
    {
        /// <summary>
        /// IncludeFields is needed because levels and settings are public fields. The string enum
        /// converter reads enums by name, as in "MemoryGame".
        /// </summary>
        internal static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions
        {
            IncludeFields = true,
            Converters = { new JsonStringEnumConverter() }
        };

        public const string DefaultLevelsResourcePath = "levels/levels.txt";

        /// <summary>
        /// Can be changed before CreateInstance to load another list.
        /// </summary>
        public static string LevelsResourcePath = DefaultLevelsResourcePath;

        public static GameLevels Instance { get; private set; }

        private List<GameLevelStream> streams = new List<GameLevelStream>();

        public static void CreateInstance()
        {
            GameLevels levels = new GameLevels();
            // Resources.Load takes a path without extension, so levels/levels.txt becomes
            // levels/levels.
            string path = Path.ChangeExtension(LevelsResourcePath, null);
            TextAsset asset = Resources.Load<TextAsset>(path);
            // When the asset is missing, Instance is still set, with no streams, so lookups return
            // null or nothing.
            if (asset == null)
            {
                Debug.LogError("Levels list not found: " + LevelsResourcePath);
            }
            else
            {
                levels.streams = JsonSerializer.Deserialize<List<GameLevelStream>>(asset.text, jsonOptions);
                foreach (GameLevelStream stream in levels.streams)
                {
                    // StreamName is not in the JSON, so it is set here; FullName and every
                    // full-name lookup depend on it.
                    foreach (GameLevel level in stream.streamLevels)
                        level.StreamName = stream.streamName;
                }
            }
            // Calling CreateInstance again replaces the whole set of levels.
            Instance = levels;
        }

        /// <summary>
        /// Appends to the given list without clearing it; the levels added are the loaded objects,
        /// not copies.
        /// </summary>
        public void GetLevelList(IList<GameLevel> list)
        {
            foreach (GameLevelStream stream in streams)
            {
                foreach (GameLevel level in stream.streamLevels)
                    list.Add(level);
            }
        }

        /// <summary>
        /// The level by its full name, Stream:Level.
        /// </summary>
        public GameLevel GetLevel(string fullName)
        {
            // A linear scan in which the first match wins if two levels share a full name.
            foreach (GameLevelStream stream in streams)
            {
                foreach (GameLevel level in stream.streamLevels)
                {
                    if (level.FullName == fullName)
                        return level;
                }
            }
            return null;
        }

        public GameLevelStream GetStream(string streamName)
        {
            // The first stream with the name, or null when none has it.
            return streams.Find(s => s.streamName == streamName);
        }

        /// <summary>
        /// A copy of the stream whose level list can be changed; with deepCopyLevels, the levels are copies too.
        /// </summary>
        public GameLevelStream CopyStream(string streamName, bool deepCopyLevels)
        {
            GameLevelStream stream = GetStream(streamName);
            if (stream == null)
                return null;
            // Deep copies let the levels be edited without touching the loaded ones.
            if (deepCopyLevels)
                return stream.DeepCopy();
            // A shallow copy: the list is new, but the levels are the same objects, so editing a
            // level changes the loaded one.
            return new GameLevelStream { streamName = stream.streamName, streamLevels = new List<GameLevel>(stream.streamLevels) };
        }

        public List<string> GetStreamNamesList()
        {
            return streams.ConvertAll(s => s.streamName);
        }

        /// <summary>
        /// The first level, in stream order, that the condition accepts.
        /// </summary>
        public GameLevel GetFirstApplicableLevel(Func<GameLevel, bool> isApplicable)
        {
            // Streams in file order, then levels in stream order. Null when no level is accepted.
            foreach (GameLevelStream stream in streams)
            {
                foreach (GameLevel level in stream.streamLevels)
                {
                    if (isApplicable(level))
                        return level;
                }
            }
            return null;
        }
    }
}
