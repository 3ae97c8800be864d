// Stand-in for Unity's audio (AudioClip, AudioSource, AudioListener): own code for the headless run, not Unity's.
// Nothing is heard; a source keeps its settings, counts its plays and is playing until its clip's length has passed.
using System;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        private float lengthField;

        private AudioClip()
        {
        }

        /// <summary>
        /// The clip's length in seconds.
        /// </summary>
        public float length
        {
            get { return lengthField; }
        }

        /// <summary>
        /// Makes a clip of lengthSamples samples per channel at frequency samples a second; its data is silence.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples <= 0) throw new ArgumentException("Length of created clip must be larger than 0");
            if (channels <= 0) throw new ArgumentException("Number of channels in created clip must be greater than 0");
            if (frequency <= 0) throw new ArgumentException("Frequency in created clip must be greater than 0");
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.lengthField = (float)lengthSamples / frequency;
            return clip;
        }
    }

    public class AudioSource : Behaviour
    {
        private AudioClip clipField;
        private float volumeField = 1f;
        private float pitchField = 1f;
        private bool loopField;
        private bool playOnAwakeField = true;

        // Playback state, in plain fields; times are unscaled, as audio does not follow Time.timeScale.
        private bool playing;
        private float playStartTime;
        private int playFrame;
        private float oneShotEndTime;
        private int lastUpdateFrame;
        private int stateOwnerID;

        /// <summary>
        /// How many times Play() has started the clip.
        /// </summary>
        internal int playCount;

        /// <summary>
        /// How many clips PlayOneShot has started.
        /// </summary>
        internal int oneShotCount;

        /// <summary>
        /// The clip PlayOneShot started last.
        /// </summary>
        internal AudioClip lastOneShot;

        public AudioSource()
        {
            stateOwnerID = GetInstanceID();
        }

        public AudioClip clip
        {
            get { return clipField; }
            set { clipField = value; }
        }

        public float volume
        {
            get { return volumeField; }
            set { volumeField = Mathf.Clamp01(value); }
        }

        public float pitch
        {
            get { return pitchField; }
            set { pitchField = value; }
        }

        public bool loop
        {
            get { return loopField; }
            set { loopField = value; }
        }

        public bool playOnAwake
        {
            get { return playOnAwakeField; }
            set { playOnAwakeField = value; }
        }

        public bool isPlaying
        {
            get { return isActiveAndEnabled && (playing || oneShotEndTime > Time.unscaledTime); }
        }

        public void Play()
        {
            if (clipField == null) return;
            if (!isActiveAndEnabled)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            playing = true;
            playFrame = Time.frameCount;
            playStartTime = Time.unscaledTime;
            playCount++;
        }

        public void PlayOneShot(AudioClip clip)
        {
            if (clip == null) return;
            if (!isActiveAndEnabled)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            float pitchAbs = Mathf.Abs(pitchField);
            float end = pitchAbs > 0f ? Time.unscaledTime + clip.length / pitchAbs : float.PositiveInfinity;
            oneShotEndTime = Mathf.Max(oneShotEndTime, end);
            playFrame = Time.frameCount;
            lastOneShot = clip;
            oneShotCount++;
        }

        public void Stop()
        {
            playing = false;
            oneShotEndTime = 0f;
        }

        private float EndTime(AudioClip playedClip, float start)
        {
            float pitchAbs = Mathf.Abs(pitchField);
            if (loopField || pitchAbs <= 0f) return float.PositiveInfinity;
            return start + playedClip.length / pitchAbs;
        }

        internal override void EngineUpdate()
        {
            if (stateOwnerID != GetInstanceID())
            {
                // A copy made by Instantiate: it starts silent, as a new source.
                stateOwnerID = GetInstanceID();
                playing = false;
                oneShotEndTime = 0f;
                playFrame = 0;
                lastUpdateFrame = 0;
                playCount = 0;
                oneShotCount = 0;
                lastOneShot = null;
            }
            bool justEnabled = lastUpdateFrame == 0 || lastUpdateFrame < Time.frameCount - 1;
            if (justEnabled)
            {
                // Not updated last frame: the source was off in between (which stops it) or is new; playOnAwake starts it.
                if (lastUpdateFrame != 0 && playFrame <= lastUpdateFrame)
                {
                    playing = false;
                    oneShotEndTime = 0f;
                }
                if (playOnAwakeField && !playing && playFrame <= lastUpdateFrame) Play();
            }
            lastUpdateFrame = Time.frameCount;
            if (playing && (clipField == null || Time.unscaledTime >= EndTime(clipField, playStartTime))) playing = false;
        }
    }

    public class AudioListener : Behaviour
    {
    }
}
