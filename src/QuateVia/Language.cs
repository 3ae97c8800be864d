using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia
{
    /// <summary>
    /// The game's texts in the current language, read from languages/CODE in Resources: lines key=value,
    /// grouped by [Category] lines (keys before the first category have none). A language without a file uses English.
    /// </summary>
    public static class Language
    {
        private static readonly Dictionary<string, string> texts = new Dictionary<string, string>();

        public static void SwitchLanguage(LanguageCode code)
        {
            // A code without its own file falls back to English. The texts stay empty only when
            // English is missing too.
            TextAsset asset = Resources.Load<TextAsset>("languages/" + code) ?? Resources.Load<TextAsset>("languages/" + LanguageCode.EN);
            // Cleared before the null check, so a failed switch keeps no texts from the previous
            // language.
            texts.Clear();
            if (asset == null)
            {
                Debug.LogError("No language file for " + code);
                return;
            }

            string category = "";
            // Splitting on '\n' and then trimming also drops the '\r' of Windows line ends.
            foreach (string rawLine in asset.text.Split('\n'))
            {
                string line = rawLine.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    category = line.Substring(1, line.Length - 2);
                }
                else
                {
                    int split = line.IndexOf('=');
                    // split > 0 skips lines without '=' and lines with an empty key. The value may
                    // itself contain '='. A repeated key overwrites the earlier one.
                    if (split > 0)
                        texts[category + "/" + line.Substring(0, split).Trim()] = line.Substring(split + 1).Trim();
                }
            }
        }

        /// <summary>
        /// The text for the key, or null when the language has none.
        /// </summary>
        public static string Get(string key, string category = "")
        {
            string text;
            // Keys read before any category are stored as "/key", which is what the default empty
            // category looks up.
            return texts.TryGetValue(category + "/" + key, out text) ? text : null;
        }
    }
}
