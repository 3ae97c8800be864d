// Stand-in for Unity's event system (UnityEngine.EventSystems): own code for the headless run, not Unity's.
// The current EventSystem reads the mouse each frame, finds the object under it (screen-space UI first, then the
// physics raycasters' cameras) and sends pointer enter/exit and click to the handlers, bubbling up the hierarchy.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public class BaseEventData
    {
        private readonly EventSystem eventSystem;

        public BaseEventData(EventSystem eventSystem)
        {
            this.eventSystem = eventSystem;
        }
    }

    public class PointerEventData : BaseEventData
    {
        /// <summary>
        /// Only the left button is defined here, and Update always reports it, so right and middle
        /// clicks never reach handlers. Unity's InputButton also has Right and Middle.
        /// </summary>
        public enum InputButton
        {
            Left
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public Vector2 position { get; set; }
        public Vector2 pressPosition { get; set; }
        public int clickCount { get; set; }
        public float clickTime { get; set; }
        public InputButton button { get; set; }
        public GameObject pointerPress { get; set; }
        public GameObject pointerEnter { get; set; }
    }

    public abstract class BaseRaycaster : Behaviour
    {
        /// <summary>
        /// The object the ray through the given screen point hits first, or null.
        /// </summary>
        internal abstract GameObject RaycastObject(Vector2 screenPosition);

        internal abstract float SortDepth { get; }
    }

    /// <summary>
    /// Lets the event system find colliders under the pointer through the camera on the same object.
    /// </summary>
    [RequireComponent(typeof(Camera))]
    public class PhysicsRaycaster : BaseRaycaster
    {
        internal override float SortDepth
        {
            get
            {
                Camera cam = GetComponent<Camera>();
                return cam == null ? float.MinValue : cam.depth;
            }
        }

        internal override GameObject RaycastObject(Vector2 screenPosition)
        {
            Camera cam = GetComponent<Camera>();
            if (cam == null || !cam.enabled) return null;
            Ray ray = cam.ScreenPointToRay(new Vector3(screenPosition.x, screenPosition.y, 0f));
            RaycastHit hit;
            if (!Physics.Raycast(ray, out hit, cam.farClipPlane, cam.cullingMask)) return null;
            return hit.collider == null ? null : hit.collider.gameObject;
        }
    }

    public class EventSystem : MonoBehaviour
    {
        private const float DoubleClickTime = 0.3f;

        private static readonly List<EventSystem> enabledSystems = new List<EventSystem>();
        private static EventSystem currentInternal;

        [NonSerialized]
        private PointerEventData pointer;
        [NonSerialized]
        private GameObject lastPress;
        private readonly List<GameObject> hovered = new List<GameObject>();
        [NonSerialized]
        private int raycastFrame = -1;
        [NonSerialized]
        private GameObject raycastTarget;

        public static EventSystem current
        {
            get { return currentInternal; }
        }

        /// <summary>
        /// Whether the pointer is over an object the event system can send events to (UI or a collider) this frame.
        /// </summary>
        public bool IsPointerOverGameObject()
        {
            return PointerTarget() != null;
        }

        private void OnEnable()
        {
            enabledSystems.RemoveAll(s => s == null);
            enabledSystems.Remove(this);
            enabledSystems.Add(this);
            currentInternal = this;
        }

        private void OnDisable()
        {
            ExitAll();
            if (pointer != null) pointer.pointerPress = null;
            enabledSystems.Remove(this);
            enabledSystems.RemoveAll(s => s == null);
            if (currentInternal == this) currentInternal = enabledSystems.Count > 0 ? enabledSystems[enabledSystems.Count - 1] : null;
        }

        /// <summary>
        /// The system reads the mouse itself each frame, with no input module, and sends only
        /// enter, exit and click. In Unity an EventSystem sends no events without a BaseInputModule
        /// component, and the standard module also sends down, up and drag events.
        /// </summary>
        private void Update()
        {
            if (currentInternal != this) return;
            if (pointer == null) pointer = new PointerEventData(this);
            GameObject target = PointerTarget();
            pointer.position = Input.mousePosition;
            pointer.button = PointerEventData.InputButton.Left;
            HandleEnterAndExit(target);
            if (Input.GetMouseButtonDown(0)) Press(target);
            if (Input.GetMouseButtonUp(0)) Release(target);
        }

        internal GameObject PointerTarget()
        {
            if (raycastFrame != Time.frameCount)
            {
                raycastFrame = Time.frameCount;
                Vector2 position = Input.mousePosition;
                raycastTarget = RaycastUI(position);
                if (raycastTarget == null) raycastTarget = RaycastPhysics(position);
            }
            return raycastTarget != null ? raycastTarget : null;
        }

        private void Press(GameObject target)
        {
            float time = Time.unscaledTime;
            GameObject newPressed = GetEventHandler<IPointerClickHandler>(target);
            if (newPressed != null && newPressed == lastPress && time - pointer.clickTime < DoubleClickTime) pointer.clickCount++;
            else pointer.clickCount = 1;
            pointer.clickTime = time;
            pointer.pressPosition = pointer.position;
            pointer.pointerPress = newPressed;
            lastPress = newPressed;
        }

        private void Release(GameObject target)
        {
            GameObject pressed = pointer.pointerPress;
            pointer.pointerPress = null;
            if (pressed == null) return;
            if (GetEventHandler<IPointerClickHandler>(target) != pressed) return;
            pointer.pointerPress = pressed;
            Execute<IPointerClickHandler>(pressed, h => h.OnPointerClick(pointer));
            pointer.pointerPress = null;
        }

        /// <summary>
        /// Sends exit to the objects left (up to the ancestor shared with the new one) and enter to those entered.
        /// </summary>
        private void HandleEnterAndExit(GameObject target)
        {
            GameObject old = null;
            foreach (GameObject go in hovered)
            {
                if (go != null)
                {
                    old = go;
                    break;
                }
            }
            if (target == null || old == null)
            {
                ExitAll();
                if (target == null) return;
            }
            else if (old == target)
            {
                return;
            }

            Transform commonRoot = null;
            if (old != null)
            {
                for (Transform t = old.transform; t != null; t = t.parent)
                {
                    if (target.transform.IsChildOf(t))
                    {
                        commonRoot = t;
                        break;
                    }
                }
                for (Transform t = old.transform; t != null && t != commonRoot; t = t.parent)
                {
                    Execute<IPointerExitHandler>(t.gameObject, h => h.OnPointerExit(pointer));
                }
            }
            hovered.Clear();
            pointer.pointerEnter = target;
            for (Transform t = target.transform; t != null; t = t.parent)
            {
                hovered.Add(t.gameObject);
            }
            for (Transform t = target.transform; t != null && t != commonRoot; t = t.parent)
            {
                Execute<IPointerEnterHandler>(t.gameObject, h => h.OnPointerEnter(pointer));
            }
        }

        private void ExitAll()
        {
            GameObject[] left = hovered.ToArray();
            hovered.Clear();
            if (pointer != null) pointer.pointerEnter = null;
            foreach (GameObject go in left)
            {
                if (go != null) Execute<IPointerExitHandler>(go, h => h.OnPointerExit(pointer));
            }
        }

        private static bool ShouldSendTo(Component c)
        {
            Behaviour b = c as Behaviour;
            return !c.destroyed && (b == null || b.isActiveAndEnabled);
        }

        private static GameObject GetEventHandler<T>(GameObject root) where T : class, IEventSystemHandler
        {
            if (root == null) return null;
            for (Transform t = root.transform; t != null; t = t.parent)
            {
                foreach (Component c in t.gameObject.components)
                {
                    if (c is T && ShouldSendTo(c)) return t.gameObject;
                }
            }
            return null;
        }

        private static void Execute<T>(GameObject target, Action<T> functor) where T : class, IEventSystemHandler
        {
            if (target == null) return;
            foreach (Component c in target.components.ToArray())
            {
                T handler = c as T;
                if (handler == null || !ShouldSendTo(c)) continue;
                try
                {
                    functor(handler);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        private static GameObject RaycastPhysics(Vector2 position)
        {
            List<BaseRaycaster> raycasters = new List<BaseRaycaster>(Object.FindObjectsOfType<BaseRaycaster>());
            List<KeyValuePair<float, BaseRaycaster>> sorted = new List<KeyValuePair<float, BaseRaycaster>>();
            foreach (BaseRaycaster r in raycasters) sorted.Add(new KeyValuePair<float, BaseRaycaster>(r.SortDepth, r));
            sorted.Sort((a, b) => b.Key.CompareTo(a.Key));
            foreach (KeyValuePair<float, BaseRaycaster> entry in sorted)
            {
                GameObject hit = entry.Value.RaycastObject(position);
                if (hit != null) return hit;
            }
            return null;
        }

        /// <summary>
        /// The last object in hierarchy order, among the screen-space UI objects under the point that take events.
        /// </summary>
        private static GameObject RaycastUI(Vector2 position)
        {
            // UI hits here need no Canvas or GraphicRaycaster, and any enabled IEventSystemHandler
            // makes an object a target even without a Graphic. In Unity only a GraphicRaycaster
            // finds UI, and only through Graphics with raycastTarget set.
            GameObject top = null;
            foreach (GameObject root in OrderedRoots()) VisitUI(root.transform, position, ref top);
            return top;
        }

        private static List<GameObject> OrderedRoots()
        {
            List<GameObject> roots = new List<GameObject>();
            HashSet<GameObject> seen = new HashSet<GameObject>();
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                foreach (GameObject go in SceneManager.GetSceneAt(i).GetRootGameObjects())
                {
                    if (!go.destroyed && seen.Add(go)) roots.Add(go);
                }
            }
            foreach (GameObject go in Engine.AllGameObjects())
            {
                if (go.transform.parent == null && seen.Add(go)) roots.Add(go);
            }
            return roots;
        }

        private static void VisitUI(Transform t, Vector2 position, ref GameObject top)
        {
            GameObject go = t.gameObject;
            if (!go.activeInHierarchy) return;
            foreach (Component c in go.components)
            {
                CanvasGroup group = c as CanvasGroup;
                if (group != null && group.enabled && !group.blocksRaycasts) return;
            }
            RectTransform rt = t as RectTransform;
            if (rt != null && TakesEvents(go) && ScreenContains(rt, position)) top = go;
            for (int i = 0; i < t.childCount; i++) VisitUI(t.GetChild(i), position, ref top);
        }

        private static bool TakesEvents(GameObject go)
        {
            foreach (Component c in go.components)
            {
                Behaviour b = c as Behaviour;
                if (c.destroyed || (b != null && !b.enabled)) continue;
                if (c is IEventSystemHandler) return true;
                UI.Graphic graphic = c as UI.Graphic;
                if (graphic != null && graphic.raycastTarget) return true;
            }
            return false;
        }

        private static bool ScreenContains(RectTransform rt, Vector2 position)
        {
            // The rect is tested as axis-aligned from world position and lossyScale, with world
            // units taken as screen pixels, so a rotated rect counts as unrotated. Unity's UI
            // raycast accounts for rotation and the canvas camera.
            Vector3 origin = rt.position;
            Vector3 scale = rt.lossyScale;
            Rect r = rt.rect;
            float x0 = origin.x + r.x * scale.x;
            float x1 = origin.x + (r.x + r.width) * scale.x;
            float y0 = origin.y + r.y * scale.y;
            float y1 = origin.y + (r.y + r.height) * scale.y;
            return position.x >= Mathf.Min(x0, x1) && position.x <= Mathf.Max(x0, x1) && position.y >= Mathf.Min(y0, y1) && position.y <= Mathf.Max(y0, y1);
        }
    }
}
