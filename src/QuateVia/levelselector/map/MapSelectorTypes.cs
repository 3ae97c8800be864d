using System;
using System.Collections;
using System.Collections.Generic;
using QuateVia.adventuremap;
using QuateVia.avatar.items;
using QuateVia.levels;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.levelselector.map
{
    /// <summary>
    /// The level choices around a level node: a button per level (LevelChoice1, LevelChoice2 ...) in a circle around
    /// the node's place on the screen. Choosing one closes the menu and calls back with the level; Escape, the avatar
    /// walking away or the map going closes it.
    /// </summary>
    public class RadialLevelMenu : MonoBehaviour
    {
        [SerializeField]
        private Button buttonTemplate;
        [SerializeField]
        private float radius = 120f;

        private readonly List<Button> buttons = new List<Button>();
        private Camera mapCamera;
        private Vector3 worldPosition;

        public void PresentLevels(List<GameLevel> levels, Action<GameLevel> onChosen, Vector3 worldPosition, Camera camera)
        {
            // Closing first removes the buttons of an earlier call and keeps the Escape handler
            // from being added twice.
            Close();
            mapCamera = camera;
            this.worldPosition = worldPosition;
            Vector3 center = camera.WorldToScreenPoint(worldPosition);
            transform.position = new Vector3(center.x, center.y, 0f);
            for (int i = 0; i < levels.Count; i++)
            {
                // The listener captures this local level, so each button calls back with its own
                // level.
                GameLevel level = levels[i];
                // Angles start at the top (PI/2) and go clockwise in equal steps. With 4 levels
                // the buttons sit at the top, right, bottom and left.
                float angle = Mathf.PI * 0.5f - 2f * Mathf.PI * i / levels.Count;
                Button button = Instantiate(buttonTemplate, transform);
                button.name = "LevelChoice" + (i + 1);
                button.transform.position = transform.position + new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f) * radius;
                button.onClick.AddListener(() =>
                {
                    Debug.Log("Level chosen: " + level.FullName);
                    // The menu closes before the callback, so the callback may open it again.
                    Close();
                    onChosen(level);
                });
                button.gameObject.SetActive(true);
                buttons.Add(button);
                Debug.Log("Radial menu " + button.name + ": " + level.FullName + " (" + level.settings.moduleSettings.gameModule + ")");
            }
            gameObject.SetActive(true);
            GInput.OnEscapePressedEvent += OnEscape;
        }

        private void LateUpdate()
        {
            // The menu closes when the camera is gone or the avatar moves. Otherwise it follows
            // the node's world point each frame while the camera moves.
            if (mapCamera == null || (AvatarNavigator.HasInstance && AvatarNavigator.Instance.GetComponent<AvatarLocomotion>().IsMoving))
            {
                Close();
                return;
            }
            Vector3 center = mapCamera.WorldToScreenPoint(worldPosition);
            transform.position = new Vector3(center.x, center.y, 0f);
        }

        private bool OnEscape()
        {
            Close();
            return true;
        }

        private void Close()
        {
            // Removing a handler that was not added does nothing, so Close may run when the menu
            // is already closed.
            GInput.OnEscapePressedEvent -= OnEscape;
            foreach (Button button in buttons)
                Destroy(button.gameObject);
            buttons.Clear();
            gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            // This runs when the menu is destroyed while still open.
            GInput.OnEscapePressedEvent -= OnEscape;
        }
    }

    /// <summary>
    /// The card spinning on the map while it is played: spins, then lets the card's map behaviour do its part.
    /// </summary>
    public class MapCard : MonoBehaviour
    {
        [SerializeField]
        private float spinDuration = 1f;

        public Card Card { get; set; }

        public IEnumerator PlayCard()
        {
            Debug.Log("Playing card " + Card.info.name);
            // Two full turns (720 degrees) over spinDuration, driven by time rather than frames.
            // Halfway through the duration, the card is at 360 degrees.
            for (float t = 0f; t < spinDuration; t += Time.deltaTime)
            {
                transform.localRotation = Quaternion.Euler(0f, 720f * t / spinDuration, 0f);
                yield return null;
            }
            // The loop stops short of spinDuration, so the rotation is set back exactly.
            transform.localRotation = Quaternion.identity;
            BaseMapCardBehaviour behaviour = Card.CardBehaviour as BaseMapCardBehaviour;
            // A card without a map behaviour only spins.
            if (behaviour != null)
                yield return behaviour.Use();
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// What a map card does when played; the map's inputs stay off after it when keepInputsDisabled (its own UI turns
    /// them on again).
    /// </summary>
    public abstract class BaseMapCardBehaviour : MonoBehaviour
    {
        public bool keepInputsDisabled;

        public abstract IEnumerator Use();
    }

    /// <summary>
    /// The shop ticket: opens the map's shop dialog.
    /// </summary>
    public class ShopTicketCard : BaseMapCardBehaviour
    {
        public ShopTicketCard()
        {
            // The shop dialog turns the map's inputs on again, so they stay off after this card.
            keepInputsDisabled = true;
        }

        public override IEnumerator Use()
        {
            AdventureMapLevelSelector.Instance.UseShopCard(GetComponent<Card>());
            yield break;
        }
    }

    /// <summary>
    /// Scales the avatar (or its head) for a while through the map's avatar scaler.
    /// </summary>
    public class AvatarScaleCard : BaseMapCardBehaviour
    {
        /// <summary>
        /// By default the whole avatar is doubled in size for a duration of 30.
        /// </summary>
        public Vector3 scaleMul = new Vector3(2f, 2f, 2f);
        public AvatarBodyPart bodyPart = AvatarBodyPart.WHOLE;
        public float duration = 30f;

        public override IEnumerator Use()
        {
            TimedAvatarScaler scaler = FindObjectOfType<TimedAvatarScaler>();
            // Without a scaler in the scene, the card only logs a warning.
            if (scaler == null)
                Debug.LogWarning("No avatar scaler for card " + name);
            else
                scaler.Scale(scaleMul, bodyPart, duration);
            yield break;
        }
    }

    /// <summary>
    /// The black fill that zooms in to a point or out from it: Zoom is the scale of its opening (0 closed, 6 open).
    /// </summary>
    public class ZoomFill : MonoBehaviour
    {
        [SerializeField]
        private Transform wrapper;

        public float Zoom
        {
            // Only x is read; the setter always scales all three axes equally.
            get { return wrapper.localScale.x; }
            set { wrapper.localScale = Vector3.one * value; }
        }

        public Transform Wrapper
        {
            get { return wrapper; }
        }

        /// <summary>
        /// Zoom and Wrapper use the wrapper, so check this first where it may not be set.
        /// </summary>
        public bool HasWrapper
        {
            get { return wrapper != null; }
        }
    }

    /// <summary>
    /// A card to be played when the map screen has loaded.
    /// </summary>
    public static class MapScreen
    {
        public static Card UseCardQueue { get; set; }
    }
}
