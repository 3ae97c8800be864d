// Stand-in for Unity's audio (AudioClip, AudioSource, AudioListener): own code for the headless run, not Unity's.
// Nothing is heard; a source counts its plays.
namespace UnityEngine
{
    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        /// <summary>
        /// How many times Play() has started the source.
        /// </summary>
        internal int playCount;

        public void Play()
        {
            if (!isActiveAndEnabled)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            playCount++;
        }
    }

    public class AudioListener : Behaviour
    {
    }
}
