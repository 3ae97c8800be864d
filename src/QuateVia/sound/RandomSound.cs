using UnityEngine;

namespace QuateVia.sound
{
    /// <summary>
    /// A sound played as one of its clips, picked at random.
    /// </summary>
    public class RandomSound
    {
        private readonly AudioClip[] clips;

        public RandomSound(params AudioClip[] clips)
        {
            this.clips = clips;
        }

        public AudioClip GetClip()
        {
            // The int overload never returns the upper bound, so any clip can be picked. The array
            // must hold at least one clip.
            return clips[Random.Range(0, clips.Length)];
        }
    }
}
