/*
 * Plays clips through a growing pool of AudioSources kept as children of one engine component,
 * which Instance creates on the persistent object on first use. Play reuses the first source that
 * is not playing, or adds a new one, and returns a PlayingSound that ties that source to the clip.
 * The SoundSet overload picks a random clip first, and Play3D places the source and makes it fully
 * spatial after starting it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.sound
{
    /// <summary>
    /// Plays sounds through a pool of audio sources on the persistent object (a 3D sound at its source's place).
    /// </summary>
    public class SoundEngine : MonoBehaviour
    {
        private static SoundEngine _instance;

        private readonly List<AudioSource> sources = new List<AudioSource>();

        public static SoundEngine Instance
        {
            get
            {
                if (_instance == null)
                    _instance = Game.PersistentObject.AddOrGetComponent<SoundEngine>();
                return _instance;
            }
        }

        public PlayingSound Play(AudioClip clip, float volume = 1f, float pitch = 1f)
        {
            if (clip == null)
                return null;
            // A finished source is reused; the pool is never shrunk, so it ends as large as the
            // most sounds ever playing at once.
            AudioSource source = sources.Find(s => !s.isPlaying);
            if (source == null)
            {
                source = new GameObject("Sound", typeof(AudioSource)).GetComponent<AudioSource>();
                source.transform.SetParent(transform, false);
                sources.Add(source);
            }
            source.clip = clip;
            source.volume = volume;
            source.pitch = pitch;
            // Reset to 2D because a reused source may still carry the 3D blend that Play3D set.
            source.spatialBlend = 0f;
            source.Play();
            return new PlayingSound(source, clip);
        }

        public PlayingSound Play(SoundSet sounds, float volume = 1f, float pitch = 1f)
        {
            if (sounds == null || sounds.clips == null || sounds.clips.Length == 0)
                return null;
            // Random.Range with ints excludes the max, so the index falls in 0..Length-1.
            return Play(sounds.clips[Random.Range(0, sounds.clips.Length)], volume, pitch);
        }

        public PlayingSound Play3D(AudioClip clip, GameObject source)
        {
            PlayingSound sound = Play(clip);
            if (sound != null)
            {
                sound.source.transform.position = source.transform.position;
                sound.source.spatialBlend = 1f;
            }
            return sound;
        }
    }

    /// <summary>
    /// A sound started by the sound engine; it stops being this sound once its source plays another.
    /// </summary>
    public class PlayingSound
    {
        internal readonly AudioSource source;
        private readonly AudioClip clip;

        internal PlayingSound(AudioSource source, AudioClip clip)
        {
            this.source = source;
            this.clip = clip;
        }

        public bool isPlaying
        {
            // False once the source is destroyed or has been given another clip, so an old handle
            // cannot stop a newer sound.
            get { return source != null && source.clip == clip && source.isPlaying; }
        }

        public void Stop()
        {
            if (isPlaying)
                source.Stop();
        }
    }

    /// <summary>
    /// Sounds of which one, chosen at random, is played.
    /// </summary>
    [System.Serializable]
    public class SoundSet
    {
        public AudioClip[] clips;
    }
}
