/*
 * Keeps a shadow object under a moving target, laid on the terrain and tilted to match its slope.
 * The costly terrain query runs only when the target has moved more than updateThreshold or turned
 * more than 10 degrees since the last query. Between queries the shadow just follows the target,
 * keeping the last measured height gap. Start runs one query so that lastHeightDiff and
 * lastOrientPos hold values before LateUpdate compares against them.
 */
using UnityEngine;

namespace QuateVia.adventuremap {
    public class AlignedBlobShadow : MonoBehaviour {
        [SerializeField]
        private Transform target;
        [SerializeField]
        private LayerMask terrainLayer = new LayerMask();
        [SerializeField]
        private float terrainOffset = 0.1f;
        [SerializeField]
        private float normalSampleArea = 0.5f;
        [SerializeField]
        [Tooltip("Update the shadow orientation after this much movement")]
        private float updateThreshold = 0.1f;

        private Vector3 lastOrientPos;
        private float lastOrientAngle;
        private float lastHeightDiff;

        void Start() {
            transform.position = target.position;
            UpdateShadowOrientation(target.position, target.rotation.eulerAngles.y);
        }

        void LateUpdate() {
            Vector3 pos = target.position;
            Vector3 diff = pos - lastOrientPos;
            float angle = target.rotation.eulerAngles.y;

            // Squaring the threshold lets the distance test skip a square root. The angle test
            // uses raw euler values, so turning from 359 to 1 degree counts as a 358-degree change
            // and also triggers a query.
            if (diff.sqrMagnitude > updateThreshold * updateThreshold || Mathf.Abs(lastOrientAngle - angle) > 10) {
                UpdateShadowOrientation(pos, angle);
            } else {
                // This is necessary to match the shadow's y-coordinate with the target even if the target
                // itself is moving vertically without changing direction (so we go to else-branch)
                transform.position = new Vector3(pos.x, pos.y - lastHeightDiff, pos.z);
            }
        }

        private void UpdateShadowOrientation(Vector3 targetPos, float currentAngle) {
            lastOrientAngle = currentAngle;

            Vector3 terrainPos = targetPos;
            Vector3 normal;
            int id;

            // The search starts 5 units above the target so that it begins over the target even
            // when the target's pivot is at or just below ground level.
            bool foundTerrain = PlaceOnTerrain.GetTerrainPlacement(
                targetPos + new Vector3(0, 5, 0), out terrainPos, out normal, out id, terrainLayer.value, normalSampleArea);

            if(!foundTerrain) {
                // With no terrain found, the previous height gap is reused; on a first call
                // without terrain that gap is 0, so the shadow sits at the target.
                terrainPos = new Vector3(targetPos.x, targetPos.y - lastHeightDiff, targetPos.z);
            } else {
                terrainPos = terrainPos + normal * terrainOffset;
                // Pointing the shadow's forward axis along the surface normal lays it flat against
                // the slope.
                transform.forward = normal;
            }
            transform.position = terrainPos;
            lastOrientPos = terrainPos;
            // Stored so the follow-only branch of LateUpdate keeps this same vertical gap until
            // the next query.
            lastHeightDiff = targetPos.y - terrainPos.y;
        }
    }
}
