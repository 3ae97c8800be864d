/*
 * Makes a map prop face the camera, spin an optional part and cast a blob shadow on the terrain.
 * It registers with MapBillboardManager, which calls UpdateBillboard each frame while IsVisible is
 * true and sets IsVisible from culling. Hiding switches the billboard and shadow objects off, and
 * the shadow is placed once in Start.
 */
using UnityEngine;

namespace QuateVia.adventuremap
{
    public class MapBillboard : MonoBehaviour
    {
        public Transform billboard;

        public Transform autoRotated;
        [SerializeField]
        private Vector3 autoRotationSpeed = Vector3.zero;

        [Header("Blob shadow")]
        public SpriteRenderer shadow;
        /// <summary>
        /// Radius of the culling sphere that the manager builds at this object's position.
        /// </summary>
        public float cullingRadius = 2.5f;

        [SerializeField]
        private LayerMask terrainLayer = 0;
        [SerializeField]
        private float shadowOffset = 0.1f;

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                // Setting the same value again returns early without touching the objects.
                if (_isVisible == value)
                    return;
                _isVisible = value;
                if (billboard != null)
                    billboard.gameObject.SetActive(value);
                if (shadow != null)
                    shadow.gameObject.SetActive(value);
            }
        }

        private bool _isVisible = true;

        private void Awake()
        {
            // Random starting angle of up to one second's worth of autoRotationSpeed.
            if (autoRotated != null)
                autoRotated.Rotate(autoRotationSpeed * Random.value);
        }

        private void Start()
        {
            // Registered from both Start and OnEnable; the manager ignores duplicates, so the
            // billboard is added once.
            if (MapBillboardManager.HasInstance)
                MapBillboardManager.Instance.RegisterBillboard(this);

            if (shadow != null)
            {
                // Searches for ground from 3 units above the pivot. The shadow sits shadowOffset
                // along the surface normal and faces along it, and stays off if nothing is found.
                if (PlaceOnTerrain.GetTerrainPlacement(transform.position+new Vector3(0,3,0), out Vector3 pos, out Vector3 normal, out int instanceID, terrainLayer))
                {
                    shadow.enabled = true;
                    shadow.transform.position = pos + normal * shadowOffset;
                    shadow.transform.forward = normal;
                }
                else
                {
                    shadow.enabled = false;
                }
            }
        }

        private void OnEnable() {
            if (MapBillboardManager.HasInstance)
                MapBillboardManager.Instance.RegisterBillboard(this);
        }

        private void OnDisable() {
            if (MapBillboardManager.HasInstance)
                MapBillboardManager.Instance.UnregisterBillboard(this);
        }

        internal void UpdateBillboard(Camera mainCam, float deltaTime)
        {
            // Copying the camera's forward keeps the billboard parallel to the view plane rather
            // than turning it toward the camera position.
            if (billboard != null)
                billboard.forward = mainCam.transform.forward;

            if (autoRotated != null)
                autoRotated.Rotate(autoRotationSpeed * deltaTime);
        }
    }
}
