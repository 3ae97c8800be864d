// Stand-in for Unity's audio (AudioClip, AudioSource, AudioListener): own code for the headless run, not Unity's.
// Nothing is heard; a source counts its plays and plays its clip for the clip's length (in real time).
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; private set; }

        /// <summary>
        /// A silent clip of the given length in samples at the frequency.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            // Channels and stream are ignored and nothing is checked; Unity throws on non-positive
            // sizes.
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }
    }

    public class AudioSource : Behaviour
    {
        /// <summary>
        /// How many times Play() has started the source.
        /// </summary>
        internal int playCount;

        private float endTime = -1f;

        public AudioClip clip { get; set; }

        public float volume { get; set; } = 1f;

        public float pitch { get; set; } = 1f;

        public float spatialBlend { get; set; }

        public bool isPlaying
        {
            get { return Time.unscaledTime < endTime; }
        }

        public void Play()
        {
            if (!isActiveAndEnabled)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            playCount++;
            endTime = Time.unscaledTime + (clip == null ? 0f : clip.length / Mathf.Abs(pitch));
        }

        public void Stop()
        {
            endTime = -1f;
        }
    }

    public class AudioListener : Behaviour
    {
    }
}
