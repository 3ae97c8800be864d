/*
 * Plays a one-shot appearance for an object: a particle burst, one or more 3D sounds and a
 * scale-up tween. The appearAnimPlayed flag blocks any replay and is saved as a single byte
 * through the SaveableScript overrides, so a restored object that already appeared stays still.
 * Particles need the avatar within 30 units (squared distance 900) and sounds within 20 units
 * (400). The tween plays at any distance. Errors are logged with the object name instead of being
 * thrown.
 */
using Prime31.GoKitLite;
using QuateVia.adventuremap.serialization;
using QuateVia.sound;
using System;
using UnityEngine;

namespace QuateVia.adventuremap {
    /// <summary>
    /// Plays an appearing effect from a given particle system prefab.
    /// This script will automatically destroy the particle system when it's has been played.
    /// </summary>
    [DisallowMultipleComponent]
    public class AppearEffect : SaveableScript {
        [Header("Appear effect")]
        [SerializeField]
        private ParticleSystem appearParticlesPrefab;
        [SerializeField]
        private AudioClip appearSound;
        [SerializeField]
        private AudioClip[] additionalSounds;
        /// <summary>
        /// Set only when at least one part of the effect actually plays, so an effect skipped for
        /// distance can still play on a later call.
        /// </summary>
        private bool appearAnimPlayed = false;

        [Space]
        [SerializeField]
        private bool playOnStart = true;
        [SerializeField]
        private float destroyAfterSeconds = 2.0f;
        [SerializeField]
        private Vector3 effectOffset = Vector3.zero;

        [Header("Scale tween")]
        [SerializeField]
        private Transform scaleTweenTransform;
        [SerializeField]
        private float scaleTweenDuration = 1f;
        /// <summary>
        /// Zero means no tween was started, which is how OnDestroy knows whether there is anything
        /// to stop.
        /// </summary>
        private int scaleTweenID;
        
        private void Start() {
            if(playOnStart) {
                PlayEffect();
            }
        }

        private void OnDestroy() {
            // Stops a running tween when the object is destroyed, so the tween no longer drives
            // this transform. The HasInstance check avoids touching the tween manager when none
            // exists.
            if(GoKitLite.HasInstance) {
                if(scaleTweenID != 0) {
                    GoKitLite.instance.stopTween(scaleTweenID, false);
                }
            }
        }

        public void PlayEffect() {
            try {
                if(!appearAnimPlayed) {
                    // float.MaxValue stands in when there is no avatar, so both distance checks
                    // fail; only the tween can play then.
                    float distToPlayer = AvatarNavigator.HasInstance ? (transform.position - AvatarNavigator.Instance.transform.position).sqrMagnitude : float.MaxValue;
                    if(appearParticlesPrefab != null && distToPlayer <= 900) {
                        ParticleSystem sys = Instantiate(appearParticlesPrefab);
                        sys.transform.position = transform.position + effectOffset;
                        Destroy(sys.gameObject, destroyAfterSeconds);

                        appearAnimPlayed = true;
                    }
                    if(appearSound != null && AvatarNavigator.HasInstance && distToPlayer <= 400) {
                        SoundEngine.Instance.Play3D(appearSound, gameObject);
                        appearAnimPlayed = true;

                        if(additionalSounds != null && additionalSounds.Length > 0) {
                            foreach(AudioClip clip in additionalSounds) {
                                SoundEngine.Instance.Play3D(clip, gameObject);
                            }
                        }
                    }
                    if(scaleTweenTransform != null) {
                        Vector3 originalScale = scaleTweenTransform.localScale;

                        // scaleFrom animates from nearly zero up to the current scale, and the
                        // Back ease overshoots slightly before settling.
                        var scaleTween = GoKitLite.instance.scaleFrom(scaleTweenTransform, scaleTweenDuration,
                            new Vector3(0.01f, 0.01f, 0.01f)).setEaseFunction(GoKitLiteEasing.Back.EaseOut);

                        scaleTweenID = scaleTween.getId();
                        appearAnimPlayed = true;

                        // Writes the captured scale back on completion, so the object ends at
                        // exactly its configured size.
                        scaleTween.setCompletionHandler((Transform tr) => {
                            tr.localScale = originalScale;
                        });
                    }
                }
            } catch (Exception e) {
                Debug.LogException(e);
                Debug.LogError("Error in " + gameObject.name);
            }
        }

        public override byte[] SerializeBytes() {
            // One byte: 1 if the effect has played, 0 if not.
            return new byte[] { (appearAnimPlayed ? (byte)1 : (byte)0) };
        }

        public override void DeserializeBytes(byte[] bytes) {
            // Reads only the first byte, so an empty array throws here.
            appearAnimPlayed = bytes[0] == 1;
        }
    }
}
