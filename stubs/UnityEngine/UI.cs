// Stand-in for Unity's UI components (UnityEngine.UI and CanvasGroup): own code for the headless run, not Unity's.
// Nothing is drawn; the components hold their state, and a Button clicked through the EventSystem
// invokes onClick when it and its CanvasGroups allow interaction; a grid layout places its children.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField]
        private float m_Alpha = 1f;
        [SerializeField]
        private bool m_Interactable = true;
        [SerializeField]
        private bool m_BlocksRaycasts = true;

        public float alpha
        {
            get { return m_Alpha; }
            set { m_Alpha = value; }
        }

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        public bool blocksRaycasts
        {
            get { return m_BlocksRaycasts; }
        }
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : Behaviour
    {
        [SerializeField]
        private bool m_RaycastTarget = true;

        public virtual bool raycastTarget
        {
            get { return m_RaycastTarget; }
            set { m_RaycastTarget = value; }
        }
    }

    public class Selectable : Behaviour
    {
        [SerializeField]
        private bool m_Interactable = true;

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        /// <summary>
        /// Interactable itself and not under an enabled CanvasGroup that is not interactable.
        /// </summary>
        internal bool IsInteractable()
        {
            if (!m_Interactable) return false;
            for (Transform t = transform; t != null; t = t.parent)
            {
                foreach (Component c in t.gameObject.components)
                {
                    CanvasGroup group = c as CanvasGroup;
                    if (group != null && !group.destroyed && group.enabled && !group.interactable) return false;
                }
            }
            return true;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField]
        private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return m_OnClick; }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (!isActiveAndEnabled || !IsInteractable()) return;
            m_OnClick.Invoke();
        }
    }

    public class ContentSizeFitter : Behaviour
    {
    }

    public class GridLayoutGroup : Behaviour
    {
        [SerializeField]
        private Vector2 m_CellSize = new Vector2(100f, 100f);
        [SerializeField]
        private Vector2 m_Spacing = Vector2.zero;
        [SerializeField]
        private int m_ConstraintCount = 2;

        public Vector2 cellSize
        {
            get { return m_CellSize; }
        }

        public Vector2 spacing
        {
            get { return m_Spacing; }
        }

        /// <summary>
        /// While enabled, sizes its active children to the cell and places them column by column, in
        /// m_ConstraintCount rows, from its upper left corner (the only arrangement the project's grids use).
        /// </summary>
        internal override void EngineUpdate()
        {
            RectTransform rt = transform as RectTransform;
            if (rt == null) return;
            Rect r = rt.rect;
            int n = 0;
            for (int i = 0; i < transform.childCount; i++)
            {
                RectTransform child = transform.GetChild(i) as RectTransform;
                if (child == null || !child.gameObject.activeSelf) continue;
                int column = n / m_ConstraintCount, row = n % m_ConstraintCount;
                n++;
                child.sizeDelta = m_CellSize;
                child.localPosition = new Vector3(r.x + column * (m_CellSize.x + m_Spacing.x) + m_CellSize.x * child.pivot.x,
                    r.y + r.height - row * (m_CellSize.y + m_Spacing.y) - m_CellSize.y * (1f - child.pivot.y), 0f);
            }
        }
    }
}
