/*
 * Gives the avatar one footstep particle instance per foot and moves each instance to its foot
 * bone every frame while walking. The instances are kept off the bones so their particles do not
 * inherit foot motion. InitializeFootstepEffects must run first; until it has found both feet,
 * EnableEffect returns early and UpdateEffect does nothing.
 */
using UnityEngine;

namespace QuateVia.adventuremap {
    public class AvatarFootstepEffects : MonoBehaviour {
        /// <summary>
        /// Both feet have their own particle effect, because they cannot have motion inheritance turned off
        /// if the particle effect is added to the foot bone.
        /// </summary>
        [SerializeField]
        private GameObject footstepParticlePrefab;

        private Transform leftFoot;
        private Transform rightFoot;

        private GameObject leftFootEffect;
        private ParticleSystem leftFootParticles;
        private GameObject rightFootEffect;
        private ParticleSystem rightFootParticles;

        private bool emitting = false;

        private GameObject footstepsParent;

        /// <summary>
        /// Looks up child bones named exactly "LeftFoot" and "RightFoot". A prefab instance is
        /// spawned at each foot that is found.
        /// </summary>
        internal void InitializeFootstepEffects(GameObject player) {
            Transform footTr = player.transform.FindTransformInChildren("LeftFoot");
            if(footTr != null) {
                leftFootEffect = Instantiate(footstepParticlePrefab, footTr.position, Quaternion.identity);
                leftFootEffect.name = "Left Foot Particles";
                leftFoot = footTr;
                leftFootParticles = leftFootEffect.GetComponentInChildren<ParticleSystem>();
            }
            footTr = player.transform.FindTransformInChildren("RightFoot");
            if(footTr != null) {
                rightFootEffect = Instantiate(footstepParticlePrefab, footTr.position, Quaternion.identity);
                rightFootEffect.name = "Right Foot Particles";
                rightFoot = footTr;
                rightFootParticles = rightFootEffect.GetComponentInChildren<ParticleSystem>();
            }
            
            // The shared holder exists only when both feet were found; everything else in this
            // class depends on it being non-null.
            if(leftFootEffect != null && rightFootEffect != null) {
                footstepsParent = new GameObject("Footstep Particles");
                leftFootEffect.transform.SetParent(footstepsParent.transform, true);
                rightFootEffect.transform.SetParent(footstepsParent.transform, true);

                EnableEffect(false);
                // The holder starts inactive as well as non-emitting, so no burst appears before
                // the avatar first moves.
                footstepsParent.SetActive(false);
            }
        }

        /// <summary>
        /// Meant to be called every frame while moving. The first call turns emission on; later
        /// calls only copy the foot positions.
        /// </summary>
        public void UpdateEffect() {
            if(!emitting) {
                EnableEffect(true);
            }

            // Checked again because EnableEffect returns without setting emitting when there is no
            // holder, and the foot fields would then be unset.
            if(emitting) {
                leftFootEffect.transform.position = leftFoot.position;
                rightFootEffect.transform.position = rightFoot.position;
            }
        }

        public void EnableEffect(bool enable) {
            if(footstepsParent == null) {
                return;
            }
            // The holder is only ever switched on here, never off. Turning the effect off just
            // stops emission, so particles already emitted finish their lifetime.
            if(!footstepsParent.activeSelf && enable) {
                // Enabling particle effects will also possibly emit a burst of particles
                // Thus, we need to disable empty footstep parent until the avatar starts moving
                footstepsParent.SetActive(true);
            }

            // The emission module is a struct, but setting enabled through this local copy still
            // changes the particle system itself.
            var left = leftFootParticles.emission;
            left.enabled = enable;
            var right = rightFootParticles.emission;
            right.enabled = enable;

            emitting = enable;
        }
    }
}
