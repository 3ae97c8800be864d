using UnityEngine;

namespace QuateVia.sound
{
    // SCAFFOLD
    public class SoundEngine : MonoBehaviour
    {
        public static SoundEngine Instance { get; private set; }

        public PlayingSound Play(AudioClip clip, float volume = 1f, float pitch = 1f)
        {
            return null;
        }

        public PlayingSound Play(SoundSet sounds, float volume = 1f, float pitch = 1f)
        {
            return null;
        }

        public PlayingSound Play3D(AudioClip clip, GameObject source)
        {
            return null;
        }
    }

    // SCAFFOLD
    public class PlayingSound
    {
        public bool isPlaying { get; private set; }

        public void Stop()
        {
        }
    }

    // SCAFFOLD
    [System.Serializable]
    public class SoundSet
    {
        public AudioClip[] clips;
    }
}
