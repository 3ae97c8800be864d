using System.IO;
using QuateVia.game;
using QuateVia.sound;
using UnityEngine;

namespace QuateVia.adaptation
{
    public enum ItemType
    {
        TEXT,
        IMAGE
    }

    /// <summary>
    /// An item of a trial: its text, or without text its image (a path under Resources), and the sound that says it.
    /// </summary>
    public class TrialItem
    {
        public string name;
        public string presetSoundName;
        public ItemType itemType;

        public string RichText { get; private set; }

        public string Image { get; private set; }

        public RandomSound ItemSounds { get; private set; }

        public TrialItem(string name, string richText, string image)
        {
            this.name = name;
            RichText = richText;
            Image = image;
            // Only a null text makes an image item; an empty text still counts as text.
            itemType = richText == null ? ItemType.IMAGE : ItemType.TEXT;
        }

        /// <summary>
        /// Copies the sound and type over what the main constructor derived, so the copy matches
        /// the original.
        /// </summary>
        protected TrialItem(TrialItem item) : this(item.name, item.RichText, item.Image)
        {
            presetSoundName = item.presetSoundName;
            itemType = item.itemType;
            ItemSounds = item.ItemSounds;
        }

        /// <summary>
        /// Finds the item's image by its name in the folder; without a folder or an image there, the item keeps its image.
        /// </summary>
        public void FindImage(string folder)
        {
            if (string.IsNullOrEmpty(folder))
                return;
            // One slash between folder and name: "img/" and "cat" give "img/cat".
            string path = folder.TrimEnd('/') + "/" + name;
            if (Resources.Load<Texture2D>(path) != null)
                Image = path;
            else
                Debug.LogWarning("No image " + path);
        }

        /// <summary>
        /// Finds the sound of the preset sound name, else of the name, in the game's sound folder.
        /// </summary>
        public void InitItemSound(bool warnIfMissing)
        {
            string soundName = string.IsNullOrEmpty(presetSoundName) ? name : presetSoundName;
            // Without a default folder, sounds are looked up under "sound".
            ItemSounds = FindItemSound(soundName, GameSettings.defaultSoundFolder ?? "sound");
            if (ItemSounds == null && warnIfMissing)
                Debug.LogWarning("No sound for item " + soundName);
        }

        /// <summary>
        /// The sound of the name (its extension left out) in the folder, or null when there is none.
        /// </summary>
        public static RandomSound FindItemSound(string name, string folder)
        {
            // Resources paths carry no extension: "piip.ogg" in "sound/effects/" loads
            // "sound/effects/piip".
            AudioClip clip = Resources.Load<AudioClip>(folder.TrimEnd('/') + "/" + Path.GetFileNameWithoutExtension(name));
            return clip == null ? null : new RandomSound(clip);
        }
    }

    /// <summary>
    /// An item with its place in the answer; -1 when it is not part of it.
    /// </summary>
    public class TrialItemWithOrder : TrialItem
    {
        public int correctOrder = -1;

        /// <summary>
        /// Keeps the name, texts, image, sound and type of the item.
        /// </summary>
        public TrialItemWithOrder(TrialItem item) : base(item)
        {
        }
    }
}
