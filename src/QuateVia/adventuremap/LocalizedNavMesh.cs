/*
 * Keeps a NavMesh baked around a moving target: LateUpdate recentres the NavMeshSurface on
 * followTransform plus followOffset and asks the map's path manager to rebake once the target has
 * drifted past updateDistanceThreshold. Through the static Instance, other code can request an
 * update or a bake at a given position.
 */
using UnityEngine;
using UnityEngine.AI;

namespace QuateVia.adventuremap
{
    [RequireComponent(typeof(NavMeshSurface))]
    public class LocalizedNavMesh : MonoBehaviour
    {
        [SerializeField]
        private Transform followTransform;
        [SerializeField]
        private Vector3 followOffset = Vector3.zero;
        [SerializeField]
        private float updateDistanceThreshold = 5f;

        private AdventureMap map;
        private NavMeshSurface navMeshSurf;

        public static LocalizedNavMesh Instance => _instance;

        private static LocalizedNavMesh _instance;

        private void Awake()
        {
            map = AdventureMap.Instance;
            navMeshSurf = GetComponent<NavMeshSurface>();
            _instance = this;
        }

        private void OnDestroy() {
            _instance = null;
        }

        private void LateUpdate()
        {
            if (followTransform != null)
            {
                // Compares squared distances: with a threshold of 5, a drift of more than 5 units
                // (25 squared) triggers a rebake.
                if ((navMeshSurf.center-(followTransform.position+followOffset)).sqrMagnitude > updateDistanceThreshold*updateDistanceThreshold)
                {
                    UpdateNavMesh();
                }
            }
        }

        public void UpdateNavMesh(bool asyncBake = true)
        {
            if (map == null)
                return;
            if (followTransform != null)
                navMeshSurf.center = followTransform.position + followOffset;
            map.PathManager.BakeNavMesh(asyncBake);
        }

        public void UpdateNavMeshWithPosition(Vector3 pos)
        {
            navMeshSurf.center = pos + followOffset;
            // Passes false rather than UpdateNavMesh's default asyncBake of true.
            map.PathManager.BakeNavMesh(false);
        }
    }
}
