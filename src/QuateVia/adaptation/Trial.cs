using System.Collections.Generic;
using QuateVia.sound;

namespace QuateVia.adaptation
{
    /// <summary>
    /// One task of a level: the items shown and the sounds that instruct it, in order.
    /// </summary>
    public class Trial
    {
        public readonly List<TrialItem> Items = new List<TrialItem>();

        public readonly List<RandomSound> soundInstructions = new List<RandomSound>();

        /// <summary>
        /// Practice trials are left out of the counts in MemorySpanTaskAdaptation.TrialFinished.
        /// </summary>
        public bool practiceTrial;

        public bool IsMultipleChoice { get; set; }

        public void AddItem(TrialItem item)
        {
            Items.Add(item);
        }

        /// <summary>
        /// Adds a sound to the instructions; a sound that was not found is left out.
        /// </summary>
        public void AddSoundInstruction(RandomSound sound)
        {
            if (sound != null)
                soundInstructions.Add(sound);
        }
    }
}
