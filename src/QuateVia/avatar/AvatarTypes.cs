using QuateVia.avatar.items;
using QuateVia.player;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.avatar
{
    /// <summary>
    /// Turns the avatar's eyes towards the position it looks at.
    /// </summary>
    public class EyeFollower : MonoBehaviour
    {
        public Transform head;
        public Vector3 lookAtPosition;

        [SerializeField]
        private Transform[] eyes = new Transform[0];

        /// <summary>
        /// Runs after the frame's Update and animation, so the eye rotation set here is the one
        /// that gets rendered.
        /// </summary>
        private void LateUpdate()
        {
            foreach (Transform eye in eyes)
            {
                Vector3 direction = lookAtPosition - eye.position;
                // A near-zero direction, with the target on the eye itself, has no facing, so that
                // eye keeps its last rotation.
                if (direction.sqrMagnitude > 0.0001f)
                    eye.rotation = Quaternion.LookRotation(direction);
            }
        }
    }

    /// <summary>
    /// The avatar's sounds and effects: in giant mode its steps shake the map camera.
    /// </summary>
    public static class AvatarAnimationAudio
    {
        public static bool GiantMode { get; set; }
    }

    /// <summary>
    /// The buttons beside the avatar: the inventory button is on while the player has cards.
    /// </summary>
    public class AvatarButtonManager : MonoBehaviour
    {
        private static AvatarButtonManager _instance;

        [SerializeField]
        private Button inventoryButton;

        private void Awake()
        {
            // The last manager to wake becomes the one the static call updates.
            _instance = this;
        }

        private void Start()
        {
            UpdateButtonsAvailability();
        }

        private void OnDestroy()
        {
            // Cleared only while this is still the registered manager, so a newer one stays
            // reachable.
            if (_instance == this)
                _instance = null;
        }

        public static void UpdateButtonsAvailability()
        {
            // Does nothing while no manager exists.
            if (_instance == null)
                return;
            PlayerInventory inventory = PlayerHandler.CurrentPlayer.progress.GetSetting<PlayerInventory>(ProgressID.playerInventory, null);
            // A missing inventory setting counts as no cards.
            _instance.inventoryButton.interactable = inventory != null && inventory.cardPrefabIDs.Count > 0;
            Debug.Log("Inventory button " + (_instance.inventoryButton.interactable ? "on" : "off"));
        }
    }

    /// <summary>
    /// The button that ends the avatar's scaling early; it shows the sprite of the scaling going on.
    /// </summary>
    public class RevertAvatarScale : MonoBehaviour
    {
        [SerializeField]
        private GameObject[] sprites = new GameObject[0];

        /// <summary>
        /// Sprites in order: whole avatar grown, shrunk; head grown, shrunk.
        /// </summary>
        public void SelectScalerSprite(AvatarBodyPart bodyPart, Vector3 scaleMul)
        {
            // E.g. head with scaleMul.x 0.5 gives 2 + 1 = 3. Only x decides grown or shrunk, and
            // an index past the array leaves every sprite off.
            int selected = (bodyPart == AvatarBodyPart.HEAD ? 2 : 0) + (scaleMul.x < 1f ? 1 : 0);
            for (int i = 0; i < sprites.Length; i++)
                sprites[i].SetActive(i == selected);
        }

        public void Revert()
        {
            // Ends the scaling of the first TimedAvatarScaler found; without one nothing happens.
            TimedAvatarScaler scaler = FindObjectOfType<TimedAvatarScaler>();
            if (scaler != null)
                scaler.Revert();
        }
    }
}
